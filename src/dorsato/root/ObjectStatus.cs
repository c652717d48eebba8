using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
namespace dorsato.root
{
    #region Enums

    /// <summary>
    /// The main entry point status for all objects
    /// </summary>
    public enum ObjectTaskStatus
    {
        initialized,
        running,
        started,
        success,
        inError,
        partialError,
        unknown
    }

    /// <summary>
    /// The self status that this message tells you about
    /// </summary>
    public enum StatusFinal
    {
        ok,
        inError,
        warning,
        unknown
    }
    #endregion

    /// <summary>
    /// Status information that tells you things about an object
    /// calling a process or an object. This is an action like running a
    /// process or doing somethig that has an ending.
    /// 
    /// THIS OBJECT IS NOT THREAD SAFE - DON'T USE IN MULTI THREADING ACTIVITIES
    /// </summary>
    public class ObjectStatus : XObjectNotifier
    {
        #region Properties
        /// <summary>
        /// Defaults to initialized, the enum's first member, so a new status reports FinalStatus
        /// ok. Reset sets unknown instead.
        /// </summary>
        protected ObjectTaskStatus _taskStatus;



        /// <summary>
        /// Heirarchical list of execution commands by the object, stored in the order of execution. Typically referes to any code
        /// executes and the result which can have various states.
        /// </summary>
        protected ObjectStatusMessageList _messageList = new ObjectStatusMessageList();

        #endregion


        #region Instantiation
        public ObjectStatus() { }
        public ObjectStatus(ObjectTaskStatus taskStatus)
        {
            _taskStatus = taskStatus;
        }
        #endregion


        #region Members
        /// <summary>
        /// General information indicating what that last thing we tried to do was and whether it was successful
        /// </summary>
        public ObjectTaskStatus Status
        {
            get { return _taskStatus; }
            set
            {
                // Assigning the current value raises no notifications.
                if (value == _taskStatus)
                    return;

                _taskStatus = value;
                // FinalStatus and IsRnning are derived from the task status, so they are announced
                // together with it.
                NotifyPropertyChanged(() => Status);
                NotifyPropertyChanged(() => FinalStatus);
                NotifyPropertyChanged(() => IsRnning);

            }
        }

        /// <summary>
        /// Finer grain status of the message 
        /// </summary>
        public StatusFinal FinalStatus
        {
            get
            {
                // initialized, running and started all count as ok, and partialError counts as
                // warning. unknown and any unlisted value give unknown.
                switch (_taskStatus)
                {
                    case ObjectTaskStatus.inError:
                        return StatusFinal.inError;
                    case ObjectTaskStatus.initialized:
                    case ObjectTaskStatus.running:
                    case ObjectTaskStatus.started:
                    case ObjectTaskStatus.success:
                        return StatusFinal.ok;
                    case ObjectTaskStatus.partialError:
                        return StatusFinal.warning;
                    default:
                        return StatusFinal.unknown;
                }
            }
        }

        #endregion


        /// <summary>
        /// Returns true if the task is currently running (<see cref="ObjectTaskStatus.running">ObjectTaskStatus.running </see>)
        /// </summary>
        public bool IsRnning
        { get { return _taskStatus == ObjectTaskStatus.running; } }

        #region Methods

        /// <summary>
        /// Sends property change notifications for all properties
        /// </summary>
        private void RaiseAllPropertiesChanged()
        {
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Clears the message container and resets the status
        /// </summary>
        public void Reset()
        {
            // Bypasses the Status setter, so the single all-properties notification below covers
            // the change.
            _taskStatus = ObjectTaskStatus.unknown;
            _messageList.Clear();
            RaiseAllPropertiesChanged();
        }


        public void AddMessage(string message, StatusFinal status)
        {
            // Only MessageList is announced here. ErrorMessages, HasErrors and the like are
            // announced only by AddError, AddWarning and AddSuccess, even when the status passed
            // here matches theirs. Adding messages never changes Status.
            _messageList.Add(new StatusMessage(message, status));
            NotifyPropertyChanged(() => MessageList);
        }

        public void AddMessage(string message)
        {
            // Takes the status of the last message, or unknown when the list is empty. For
            // example, after AddError("a"), AddMessage("b") is also an error.
            StatusFinal status = _messageList.Count > 0 ? _messageList[_messageList.Count - 1].Status : StatusFinal.unknown;
            AddMessage(message, status);
        }

        public void AddError(string message)
        {
            AddMessage(message, StatusFinal.inError);
            NotifyPropertyChanged(() => ErrorMessages);
            NotifyPropertyChanged(() => HasErrors);
        }

        public void AddWarning(String message)
        {
            AddMessage(message, StatusFinal.warning);
            NotifyPropertyChanged(() => WarningMessages);
            NotifyPropertyChanged(() => HasWarnings);
        }

        public void AddSuccess(String message)
        {
            AddMessage(message, StatusFinal.ok);
            NotifyPropertyChanged(() => OkMessages);
            NotifyPropertyChanged(() => HasSuccess);
        }

        #region Message Shortcuts


        public ObjectStatusMessageList MessageList
        { get { return _messageList; } }

        /// <summary>
        /// Retrieves a list of errors in the message list
        /// </summary>
        public IList<StatusMessage> ErrorMessages
        {
            // Each call builds a new list, so later messages do not show up in a list already
            // returned.
            get { return _messageList.GetMessagesInStatus(StatusFinal.inError); }
        }

        /// <summary>
        /// Retrieves a list of warnings in the message list
        /// </summary>
        public IList<StatusMessage> WarningMessages
        {
            get { return _messageList.GetMessagesInStatus(StatusFinal.warning); }
        }

        /// <summary>
        /// Returns just the success messages in the list
        /// </summary>
        public IList<StatusMessage> OkMessages
        {
            get { return _messageList.GetMessagesInStatus(StatusFinal.ok); }
        }

        /// <summary>
        /// Returns just the unknown status messages in the list
        /// </summary>
        public IList<StatusMessage> UnknownMessages
        {
            get { return _messageList.GetMessagesInStatus(StatusFinal.unknown); }
        }

        private bool HasMessageStatus(StatusFinal status)
        {
            return _messageList.Any(i => i.Status == status);
        }

        /// <summary>
        /// Returns true if errors in the message list
        /// </summary>
        public bool HasErrors
        {
            get { return HasMessageStatus(StatusFinal.inError); }
        }

        /// <summary>
        /// Returns true if warnings are in the  message list.
        /// </summary>
        public bool HasWarnings
        {
            get { return HasMessageStatus(StatusFinal.warning); }
        }

        /// <summary>
        /// Returns true if success messages are in the  message list.
        /// </summary>
        public bool HasSuccess
        {
            get { return HasMessageStatus(StatusFinal.ok); }
        }
        /// <summary>
        /// Returns true if unknown status messages are in the  message list.
        /// </summary>
        public bool HasUnknown
        {
            get { return HasMessageStatus(StatusFinal.unknown); }
        }

        #endregion


        #endregion
    }

    #region ObjectStatusMessageList
    /// <summary>
    /// Observable collection of the ObjectStatus<see cref="StatusMessage"/>List with added convenience of
    /// being able to filter objects by a particular status.
    /// </summary> 
    public class ObjectStatusMessageList : ObservableCollection<StatusMessage>
    {
        /// <summary>
        /// Threading Lock Object
        /// </summary>
        private object _lockObect = new object();

        #region Construction
        /// <summary>
        /// Initializes an empty collection of ObjectStatus <see cref="StatusMessage">Messages</see> list.
        /// </summary>
        public ObjectStatusMessageList() { }
        #endregion

        #region Business Logic

                

        /// <summary>
        /// Returns a list of all messages that match a status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public IList<StatusMessage> GetMessagesInStatus(StatusFinal status)
        {
            return this.Where( m => m.Status == status).ToList();
        }


        #endregion
        

        #region Thread Safe Overrides
        /// <summary>
        /// Adds a new message to the message list (thread safe)
        /// </summary>
        /// <param name="msg"></param>
        new public void Add(StatusMessage msg)
        {
            // A null message is dropped silently.
            if (msg == null)
                return;
            // Add and Clear hide the base methods rather than override them. A call made through a
            // Collection<StatusMessage> or ICollection<StatusMessage> reference therefore skips
            // this null check and this lock. Reads such as GetMessagesInStatus take no lock.
            lock (_lockObect)
            {
                base.Add(msg);
            }
        }


        /// <summary>
        /// Clears Message List (thread safe)
        /// </summary>
        new public void Clear()
        {
            lock (_lockObect)
            {
                base.Clear();
            }
        }
        #endregion
    }
    #endregion

    #region StatusMessage
    /// <summary>
    /// A status message that contains details and textual information as to the state of execution.
    /// This message type typically describes something that has gone wrong error message or general
    /// information.
    /// </summary>
    public class StatusMessage : XObjectNotifier
    {
        #region Properties
        protected string _message;

        /// <summary>
        /// A message built with the parameterless constructor starts as unknown.
        /// </summary>
        protected StatusFinal _messageStatus = StatusFinal.unknown;


        #endregion

        #region Constructors
        public StatusMessage() { }


        /// <summary>
        /// Status message with full information.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="status"></param>
        public StatusMessage(string message, StatusFinal status)
        {
            _message = message;
            _messageStatus = status;
        }



        #endregion

        #region Members

        /// <summary>
        /// Message title - short description of the message
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                // Setting the same value raises no notification.
                if (value == _message)
                    return;

                _message = value;
                NotifyPropertyChanged(() => Message);
            }
        }

        /// <summary>
        /// The status of message this instance holds - default is the 'unknown' property
        /// </summary>
        public StatusFinal Status
        {
            get { return _messageStatus; }
            set
            {
                if (value == _messageStatus)
                    return;

                _messageStatus = value;
                NotifyPropertyChanged(() => Status);
            }
        }

        #endregion
    }

    #endregion
}
