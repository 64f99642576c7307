using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Wtf.Net.Imp.Handlers;
using Wtf.Net.Imp.Native.Data;
using Wtf.Net.Imp.Native.Defs;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;
using Xunit;

namespace WtfHost.Tests
{
    /// <summary>
    /// How WtfServiceHandlersProvider turns a service's marked methods into the callbacks the
    /// runtime calls: what a method receives, what it answers, and which methods it takes.
    /// </summary>
    public class HandlersProviderTests
    {
        private readonly NativeActorData m_ActorData =
            WtfServiceHandlersProvider.CreateNew(null).GetNativeActorDataFromWtfService(new ProbeService());

        [Theory]
        [InlineData("echo", "plain text", true, "plain text")]
        [InlineData("echo", "", true, "")]
        [InlineData("sum", "[1,2,3]", true, "6")]
        [InlineData("sum", "", false, "Invalid Data")]
        [InlineData("sum", "not json", false, "JsonReaderException")]
        [InlineData("twice", "21", true, "42")]
        [InlineData("negate", "True", true, "False")]
        public void ParsesTheBodyByParameterType(string endPoint, string body, bool passed, string answer)
        {
            var result = Call(endPoint, body);
            Assert.Equal(passed, result.passed);
            Assert.Contains(answer, result.answer);
        }

        [Theory]
        [InlineData("store", "{\"a\":1}", "")]
        [InlineData("pair", "ab", "{\"Name\":\"ab\",\"Length\":2}")]
        [InlineData("task_pair", "ab", "{\"Name\":\"ab\",\"Length\":2}")]
        [InlineData("plain_task", "", "")]
        [InlineData("nothing", "", "null")]
        [InlineData("task_nothing", "x", "null")]
        public void AnswersByResultKind(string endPoint, string body, string answer)
        {
            Assert.Equal((true, answer), Call(endPoint, body));
        }

        [Fact]
        public void AnExceptionInAHandlerBecomesAFailedAnswer()
        {
            var result = Call("fail", "x");
            Assert.False(result.passed);
            Assert.Contains("InvalidOperationException: boom", result.answer);
        }

        [Fact]
        public void TakesMarkedMethodsWithAtMostOneParameterUnderTheServiceName()
        {
            Assert.Equal("probe", m_ActorData.ActorName);
            var endPoints = m_ActorData.InvokeCallBacks.Select(t => t.Item1)
                .Concat(m_ActorData.InvokeVoidReturnCallBacks.Select(t => t.Item1))
                .Concat(m_ActorData.InvokeVoidParamCallBacks.Select(t => t.Item1))
                .Concat(m_ActorData.InvokeVoidReturnAndVoidParamCallBacks.Select(t => t.Item1));
            Assert.Equal(new[] { "echo", "fail", "negate", "nothing", "pair", "plain_task", "store", "sum", "task_nothing",
                    "task_pair", "touch", "twice" },
                endPoints.OrderBy(name => name));
            Assert.Equal("chan", Assert.Single(m_ActorData.EventsInvokeVoidReturnCallBacks).Item1);
        }

        private (bool passed, string answer) Call(string endPoint, string body)
        {
            var callBackData = new NativeCallBackData();
            var invoke = m_ActorData.InvokeCallBacks.FirstOrDefault(t => t.Item1 == endPoint)?.Item2;
            var invokeVoidReturn = m_ActorData.InvokeVoidReturnCallBacks.FirstOrDefault(t => t.Item1 == endPoint)?.Item2;
            var invokeVoidParam = m_ActorData.InvokeVoidParamCallBacks.FirstOrDefault(t => t.Item1 == endPoint)?.Item2;
            if (invoke != null) invoke(body, ref callBackData);
            else if (invokeVoidReturn != null) invokeVoidReturn(body, ref callBackData);
            else if (invokeVoidParam != null) invokeVoidParam(ref callBackData);
            else m_ActorData.InvokeVoidReturnAndVoidParamCallBacks.Single(t => t.Item1 == endPoint).Item2(ref callBackData);
            return (callBackData.Passed, callBackData.CallBackDataOrError ?? "");
        }

        [ServiceBinding("probe")]
        private class ProbeService : IWtfService
        {
            public void OnServiceBind(IServiceContext serviceContext)
            {
            }

            public void Dispose()
            {
            }

            [ServiceEndPointUrl("echo")]
            private string Echo(string text) => text;

            [ServiceEndPointUrl("sum")]
            private int Sum(int[] values) => values.Sum();

            [ServiceEndPointUrl("twice")]
            private int Twice(int value) => value * 2;

            [ServiceEndPointUrl("negate")]
            private bool Negate(bool value) => !value;

            [ServiceEndPointUrl("store")]
            private void Store(JObject data)
            {
            }

            [ServiceEndPointUrl("touch")]
            private void Touch()
            {
            }

            [ServiceEndPointUrl("pair")]
            private Pair GetPair(string name) => new Pair { Name = name, Length = name.Length };

            [ServiceEndPointUrl("task_pair")]
            private async Task<Pair> GetPairAsync(string name)
            {
                await Task.Delay(10);
                return GetPair(name);
            }

            [ServiceEndPointUrl("task_nothing")]
            private Task<Pair> GetNothingAsync(string name) => Task.FromResult<Pair>(null);

            [ServiceEndPointUrl("plain_task")]
            private Task PlainTask() => Task.Delay(10);

            [ServiceEndPointUrl("nothing")]
            private object Nothing() => null;

            [ServiceEndPointUrl("fail")]
            private string Fail(string text) => throw new InvalidOperationException("boom");

            [ServiceEndPointUrl("two")]
            private void Two(string first, string second)
            {
            }

            [SubscribeChannel("chan")]
            private void OnChannel(JObject data)
            {
            }

            private void NotMarked(string text)
            {
            }
        }

        private class Pair
        {
            public string Name { get; set; }
            public int Length { get; set; }
        }
    }
}
