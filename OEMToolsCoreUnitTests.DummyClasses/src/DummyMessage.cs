namespace OEMToolsCoreUnitTests.DummyClasses
{
    using System;
    using OEMToolsCore.Messages;

    /// <summary>
    /// Represents a Dummy implementation of the IMessage interface for testing purposes.
    /// </summary>
    public class DummyMessage : IMessage
    {
        public string MessageType { get; set; } = "Dummy Type";

        private readonly string mContent;
        /// <summary>
        /// The content is kept as given, so ToJson and ToString return exactly this text with no
        /// serialization or validation.
        /// </summary>
        public DummyMessage(string content)
        {
            mContent = content;
        }

        public string ToJson()
        {
            return mContent;
        }

        public override string ToString()
        {
            return mContent;
        }
    }
}
