/*
 * Data contract classes report a service operation's outcome as an error flag and a message, and
 * the derived status class adds a property-bag payload. CopyObjectStatus converts an ObjectStatus
 * into the flag and message. Dump writes the same fields as text and hands the payload to the
 * container's own Dump.
 */
using System.Runtime.Serialization;
using dorsato.root;

namespace dorsato.ToolBox
{
    #region ServiceMessage and derived classes
    /// <summary>
    /// Data contract class that structures a data model's process status 
    /// in a REST service for serialisation in JSON format.
    /// </summary>
    [DataContract(Namespace = "")]
    public class ServiceMessage
    {
        /// <summary>
        /// When constructed with new, these defaults describe a successful result with empty text.
        /// </summary>
        protected bool _isInError = false;
        protected string _message = "";

        public ServiceMessage()
        {
        }

        public ServiceMessage(string message, bool isError)
        {
            _message = message;
            _isInError = isError;
        }

        [DataMember]
        public bool IsInError { get => _isInError; set => _isInError = value; }
        [DataMember(EmitDefaultValue = true)]
        public string Message { get => _message; set => _message = value; }

        /// <summary>
        /// Sets the error flag and replaces the message in one call; nothing else keeps the two
        /// fields in step.
        /// </summary>
        public void SetErrorMessage(string message)
        {
            _isInError = true;
            _message = message;
        }
    }

    [DataContract(Namespace = "")]
    public class ServicePropertyBagStatus : ServiceMessage
    {
        /// <summary>
        /// Starts as an empty container, so ResponseOutput is non-null after construction, although
        /// the setter and the second constructor can still store null, which Dump handles.
        /// </summary>
        protected PropertyBagContainer _responseOutput
                = new PropertyBagContainer();

        public ServicePropertyBagStatus()
        { }

        public ServicePropertyBagStatus(string message, PropertyBagContainer responseOutput)
            : base(message, false)
        {
            _responseOutput = responseOutput;
        }

        [DataMember(EmitDefaultValue = true)]
        public PropertyBagContainer ResponseOutput { get => _responseOutput; set => _responseOutput = value; }

        internal void CopyObjectStatus(ObjectStatus status)
        {
            if (status == null)
            {
                return;
            }
            // Only the inError final status sets the flag, and any other status clears it,
            // overwriting an earlier SetErrorMessage.
            this.IsInError = (status.FinalStatus == StatusFinal.inError);
            string messages = "";
            foreach (StatusMessage message in status.MessageList)
            {
                // Each message gets a trailing CRLF, so messages "a" and "b" yield "a\r\nb\r\n"
                // and an empty list yields "". ResponseOutput is left untouched.
                messages += message.Message + "\r\n";
            }
            this.Message = messages;

        }

        virtual public void Dump(System.IO.StreamWriter writer)
        {
            if (writer == null)
            {
                return;
            }
            writer.WriteLine("Is in error: " + IsInError.ToString());
            writer.WriteLine("Message: " + Message);
            // A null payload writes a marker line instead of throwing.
            if (ResponseOutput == null)
            {
                writer.WriteLine("Response output = null");
                return;
            }
            ResponseOutput.Dump(writer);
        }
    }
    #endregion

}
