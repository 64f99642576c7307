/*
 * Service context whose one working member is the logger, built with the same PRINEREL flag.
 * Reading any of the other four service properties throws NotSupportedException, and their four
 * types are declared as empty classes.
 */
using System;

namespace TrinityContext
{
    public class AppServiceContext : IServiceContext
    {
        public AppServiceContext(bool isPRINEREL)
        {
			this.isPRINEREL = isPRINEREL;
			this.Logger = new AppLogger(isPRINEREL);
        }
        public ILogger Logger { get; set; }
		public IWtfServiceProvider ServiceProvider => throw new NotSupportedException();
		public IPublisher Publisher => throw new NotSupportedException();
		public ISubscriber Subscriber => throw new NotSupportedException();
		public IWtfServiceContainer ServiceContainer => throw new NotSupportedException();
		private bool isPRINEREL;
    }
	public class IWtfServiceProvider { }

	public class IPublisher { }

	public class ISubscriber { }

	public class IWtfServiceContainer { }
}
