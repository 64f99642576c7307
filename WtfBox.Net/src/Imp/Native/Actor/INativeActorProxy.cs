/*
 * Combines publishing, subscribing and disposal with a call that deploys a service through a
 * native actor.
 */
using System;
using WtfPlugin.Net.Api.Service.Events.Publisher;
using WtfPlugin.Net.Api.Service.Events.Subscriber;

namespace Wtf.Net.Imp.Native.Actor
{
    internal interface INativeActorProxy: IPublisher, ISubscriber, IDisposable
    {
        void DeployWtfService();
    }
}
