/*
 * Relays application-wide notifications from any thread to whatever objects have subscribed to the
 * static events below, so senders and receivers never hold references to each other. Every
 * *_Notify method follows the same path. It copies the event's delegate and stops if the copy is
 * null. It then walks the invocation list one handler at a time, marshalling the call onto the
 * owning thread when the handler's target is an ISynchronizeInvoke, such as a Windows Forms
 * control, that requires it. All broadcasts block on marshalled handlers except the status-bar
 * one, which posts them and returns. Exceptions from any handler end that broadcast, are written
 * to the TracerX log and are not rethrown to the caller.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using BBS.TracerX;
using SelneNiaCore;
using SelneNiaCore.DAL;

namespace SelneNia.Core
{
    /// <summary>
    /// Because the events are static, each subscriber stays referenced by the event until it
    /// removes its handler, so whatever subscribes must unsubscribe when it is torn down.
    /// </summary>
    public static class Evt
    {
		/// <summary>
		/// Single TracerX logger for the class; the notify methods use it both for entry/exit
		/// tracing and for the error record written when a handler throws.
		/// </summary>
		static readonly Logger logX = Logger.GetLogger("SelneNia.Evt");

		#region application level events and delegates

		/// <summary>
		/// Parameterless signature; listeners learn only that the event happened.
		/// </summary>
		public delegate void BackThreadQuit();
		public static event BackThreadQuit BackThreadQuit_Broadcast;
		/// <summary>
		/// The broadcast pattern is explained once here; the later notify methods differ only in
		/// their arguments, log level and the details noted on them.
		/// </summary>
		public static void BackThreadQuit_Notify()
		{
			// The try wraps the whole loop, so one throwing handler stops the rest of the list
			// from being called for this broadcast; the catch logs the exception and swallows it.
			try
			{
				// InfoCall writes an entry record and disposing the CallEnder writes the exit, so
				// the using block closes the trace on the early return and on an exception alike.
				using (Logger.CallEnder je = logX.InfoCall())
				{
					//----------------------------------------
					// if we have listeners
					// fire off the event
					//----------------------------------------
					BackThreadQuit invoker = BackThreadQuit_Broadcast;
					// Testing the local copy rather than the event field means that a handler
					// removed on another thread after the copy was taken cannot make the reference
					// null between this check and the loop.
					if (invoker == null)
						return;// no listeners
					//----------------------------------------
					// loop through the listeners
					// calling each event handler
					//----------------------------------------
					foreach (BackThreadQuit handler in invoker.GetInvocationList())
					{
						//----------------------------------------
						// call the handler directly, or
						// reroute the call across the UI thread
						//----------------------------------------
						System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
						// Target is null for static handlers and is not ISynchronizeInvoke for
						// plain objects, so both run on the calling thread. For a control off its
						// thread, Invoke runs the handler on the control's thread and blocks until
						// it returns, so the caller must not be a thread the UI thread is itself
						// waiting on. On the owning thread InvokeRequired is false and the handler
						// runs directly.
						if (target != null && target.InvokeRequired)
							target.Invoke(handler, new object[] { });
						else
							handler();

						// Sleep(0) gives up the rest of this thread's time slice after each
						// handler, letting other ready threads run before the next one is called.
						Thread.Sleep(0);
					}
				}
			}
			catch (Exception e)
			{
				// Message, stack trace and source go on separate lines after a tag naming the
				// method, which is how a failed broadcast shows up in the log.
				logX.Error(string.Format("SelneNia.Evt.BackThreadQuit_Notify: {0}\n{1}\n{2}"
					, e.Message
					, e.StackTrace
					, e.Source));
			}
		}

		/// <summary>
		/// Handlers receive the new state: true for connected, false for not connected.
		/// </summary>
		public delegate void RepositoryConnectionStateChange(bool connected);
		public static event RepositoryConnectionStateChange RepositoryConnectStateChange_Broadcast;
		/// <summary>
		/// Same blocking broadcast as BackThreadQuit_Notify, plus one Info record of the new state
		/// before any handler runs, so the log shows the change even when nobody is listening.
		/// </summary>
		public static void RepositoryConnectStateChange_Notify(bool isConnected)
		{
			try
			{
				using (Logger.CallEnder je = logX.InfoCall())
				{
					// For example, isConnected false produces the message 'Repository is not
					// connected.' and true produces 'Repository is connected.'.
					logX.Info(string.Format("Repository {0} connected.", (isConnected ? "is" : "is not")));

					//----------------------------------------
					// if we have listeners
					// fire off the event
					//----------------------------------------
					RepositoryConnectionStateChange invoker = RepositoryConnectStateChange_Broadcast;
					if (invoker == null)
						return;// no listeners
					//----------------------------------------
					// loop through the listeners
					// calling each event handler
					//----------------------------------------
					foreach (RepositoryConnectionStateChange handler in invoker.GetInvocationList())
					{
						//----------------------------------------
						// call the handler directly, or
						// reroute the call across the UI thread
						//----------------------------------------
						System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
						// The bool is boxed into a one-element argument array so Invoke can pass
						// it on the UI thread; the array's order and types must match the
						// delegate's parameter list.
						if (target != null && target.InvokeRequired)
							target.Invoke(handler, new object[] { isConnected });
						else
							handler(isConnected);

						Thread.Sleep(0);
					}
				}
			}
			catch (Exception e)
			{
				logX.Error(string.Format("SelneNia.Evt.RepositoryConnectStateChange_Notify: {0}\n{1}\n{2}"
					, e.Message
					, e.StackTrace
					, e.Source));
			}
		}

        /// <summary>
        /// Parameterless like BackThreadQuit; handlers get no detail beyond the fact that the event
        /// fired.
        /// </summary>
        public delegate void RepositoryConnectDialogEnterKey();
        public static event RepositoryConnectDialogEnterKey RepositoryConnectDialogEnterKey_Broadcast;
        /// <summary>
        /// Blocking broadcast with Info-level entry/exit tracing, one handler at a time in
        /// subscription order.
        /// </summary>
        public static void RepositoryConnectDialogEnterKey_Notify()
        {
            try
            {
                using (Logger.CallEnder je = logX.InfoCall())
                {
                    //----------------------------------------
                    // if we have listeners
                    // fire off the event
                    //----------------------------------------
                    RepositoryConnectDialogEnterKey invoker = RepositoryConnectDialogEnterKey_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                    //----------------------------------------
                    // loop through the listeners
                    // calling each event handler
                    //----------------------------------------
                    foreach (RepositoryConnectDialogEnterKey handler in invoker.GetInvocationList())
                    {
                        //----------------------------------------
                        // call the handler directly, or
                        // reroute the call across the UI thread
                        //----------------------------------------
                        System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
                        // InvokeRequired is checked per handler, so a single broadcast can mix
                        // marshalled calls for control-owned handlers with direct calls for all
                        // others.
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { });
                        else
                            handler();

                        Thread.Sleep(0);
                    }
                }
            }
            catch (Exception e)
            {
                logX.Error(string.Format("SelneNia.Evt.RepositoryConnectDialogEnterKey_Notify: {0}\n{1}\n{2}"
                    , e.Message
                    , e.StackTrace
                    , e.Source));
            }
        }
		
		#endregion

		#region tree filter event

        /// <summary>
        /// The sender is passed through unchanged and may be null; nothing in this class inspects
        /// it.
        /// </summary>
        public delegate void FilterStateChange(object sender);
        public static event FilterStateChange FilterStateChange_Broadcast;
        /// <summary>
        /// Handlers run strictly in subscription order, and because Invoke waits, each one finishes
        /// before the next starts.
        /// </summary>
        public static void FilterStateChange_Notify(object sender)
        {
            try
            {
                using (Logger.CallEnder je = logX.InfoCall())
                {
                    //----------------------------------------
                    // if we have listeners
                    // fire off the event
                    //----------------------------------------
                    FilterStateChange invoker = FilterStateChange_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                    //----------------------------------------
                    // loop through the listeners
                    // calling each event handler
                    //----------------------------------------
                    foreach (FilterStateChange handler in invoker.GetInvocationList())
                    {
                        //----------------------------------------
                        // call the handler directly, or
                        // reroute the call across the UI thread
                        //----------------------------------------
                        System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
                        // Each control-owned handler is marshalled to its own control's thread, so
                        // handlers belonging to different controls are each sent to the thread
                        // that owns them.
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { sender });
                        else
                            handler(sender);

                        Thread.Sleep(0);
                    }
                }
            }
            catch (Exception e)
            {
                logX.Error(string.Format("SelneNia.Evt.FilterStateChange_Notify: {0}\n{1}\n{2}"
                    , e.Message
                    , e.StackTrace
                    , e.Source));
            }
        }

		#endregion

		#region option state event

        /// <summary>
        /// Cfg.Key names which option changed; its values come from Cfg, not from this class.
        /// </summary>
        public delegate void OptionStateChange(object sender, Cfg.Key option);
        public static event OptionStateChange OptionStateChange_Broadcast;
        /// <summary>
        /// Sender and option reach every handler in that order, whether the handler is called
        /// directly or through the Invoke argument array.
        /// </summary>
        public static void OptionStateChange_Notify(object sender, Cfg.Key option)
        {
            try
            {
                using (Logger.CallEnder je = logX.InfoCall())
                {
                    //----------------------------------------
                    // if we have listeners
                    // fire off the event
                    //----------------------------------------
                    OptionStateChange invoker = OptionStateChange_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                    //----------------------------------------
                    // loop through the listeners
                    // calling each event handler
                    //----------------------------------------
                    foreach (OptionStateChange handler in invoker.GetInvocationList())
                    {
                        //----------------------------------------
                        // call the handler directly, or
                        // reroute the call across the UI thread
                        //----------------------------------------
                        System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
                        // The argument array is { sender, option }; if its order or types did not
                        // match the delegate, the marshalled call would fail when Invoke binds the
                        // arguments.
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { sender, option });
                        else
                            handler(sender, option);

                        Thread.Sleep(0);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure here is logged only, so the code that changed the option is not told
                // that some handlers were skipped.
                logX.Error(string.Format("SelneNia.Evt.OptionStateChange_Notify: {0}\n{1}\n{2}"
                    , e.Message
                    , e.StackTrace
                    , e.Source));
            }
        }

		#endregion

		#region policy state event

        /// <summary>
        /// Carries only an integer id; what the id refers to is settled between the sender and the
        /// handlers.
        /// </summary>
        public delegate void ConfigurationStateChange(int objectId);
        public static event ConfigurationStateChange ConfigurationStateChange_Broadcast;
        /// <summary>
        /// Same blocking broadcast as the others; when marshalled, the int is boxed into the Invoke
        /// argument array.
        /// </summary>
        public static void ConfigurationStateChange_Notify(int objectId)
        {
            try
            {
                using (Logger.CallEnder je = logX.InfoCall())
                {
                    //----------------------------------------
                    // if we have listeners
                    // fire off the event
                    //----------------------------------------
                    ConfigurationStateChange invoker = ConfigurationStateChange_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                    //----------------------------------------
                    // loop through the listeners
                    // calling each event handler
                    //----------------------------------------
                    foreach (ConfigurationStateChange handler in invoker.GetInvocationList())
                    {
                        //----------------------------------------
                        // call the handler directly, or
                        // reroute the call across the UI thread
                        //----------------------------------------
                        System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { objectId });
                        else
                            handler(objectId);

                        Thread.Sleep(0);
                    }
                }
            }
            catch (Exception e)
            {
                logX.Error(string.Format("SelneNia.Evt.ConfigurationStateChange_Notify: {0}\n{1}\n{2}"
                    , e.Message
                    , e.StackTrace
                    , e.Source));
            }
        }

        /// <summary>
        /// Handlers receive the sender and the PolicyRecord exactly as passed to
        /// PolicyStateChange_Notify.
        /// </summary>
        public delegate void PolicyStateChange(object sender, PolicyRecord p);
        public static event PolicyStateChange PolicyStateChange_Broadcast;
        /// <summary>
        /// Every subscriber gets the same sender and p arguments, one after another in subscription
        /// order.
        /// </summary>
        public static void PolicyStateChange_Notify(object sender, PolicyRecord p)
        {
            try
            {
                using (Logger.CallEnder je = logX.InfoCall())
                {
                    //----------------------------------------
                    // if we have listeners
                    // fire off the event
                    //----------------------------------------
                    PolicyStateChange invoker = PolicyStateChange_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                    //----------------------------------------
                    // loop through the listeners
                    // calling each event handler
                    //----------------------------------------
                    foreach (PolicyStateChange handler in invoker.GetInvocationList())
                    {
                        //----------------------------------------
                        // call the handler directly, or
                        // reroute the call across the UI thread
                        //----------------------------------------
                        System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { sender, p });
                        else
                            handler(sender, p);

                        // The yield after each handler matches the other Info-level broadcasts.
                        Thread.Sleep(0);
                    }
                }
            }
            catch (Exception e)
            {
                logX.Error(string.Format("SelneNia.Evt.PolicyStateChange_Notify: {0}\n{1}\n{2}"
                    , e.Message
                    , e.StackTrace
                    , e.Source));
            }
        }

		#endregion

        #region repository connection event

        /// <summary>
        /// testCurrent is forwarded as given; what it means is defined by the handlers.
        /// </summary>
        public delegate void ConnectToRepositoryRequest(bool testCurrent);
        public static event ConnectToRepositoryRequest ConnectToRepositoryRequest_Broadcast;
        /// <summary>
        /// Blocking broadcast: a background caller waits here until every control-owned handler has
        /// finished on its UI thread.
        /// </summary>
        public static void ConnectToRepositoryRequest_Notify(bool testCurrent)
        {
            try
            {
                using (Logger.CallEnder je = logX.InfoCall())
                {
                    //----------------------------------------
                    // if we have listeners
                    // fire off the event
                    //----------------------------------------
                    ConnectToRepositoryRequest invoker = ConnectToRepositoryRequest_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                    //----------------------------------------
                    // loop through the listeners
                    // calling each event handler
                    //----------------------------------------
                    foreach (ConnectToRepositoryRequest handler in invoker.GetInvocationList())
                    {
                        //----------------------------------------
                        // call the handler directly, or
                        // reroute the call across the UI thread
                        //----------------------------------------
                        System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { testCurrent });
                        else
                            handler(testCurrent);

                        Thread.Sleep(0);
                    }
                }
            }
            catch (Exception e)
            {
                logX.Error(string.Format("SelneNia.Evt.ConnectToRepositoryRequest_Notify: {0}\n{1}\n{2}"
                    , e.Message
                    , e.StackTrace
                    , e.Source));
            }
        }

		#endregion

		#region Shell UI related events and delegates

        /// <summary>
        /// Unknown is 0, so it is also the value a field of this type has when nothing was
        /// assigned.
        /// </summary>
        public enum ObjectFocusHint { Unknown = 0, Parent = 1, Child = 2 };
        /// <summary>
        /// Payload for a refocus request: the record to move focus to and a hint. Both have public
        /// setters and one instance goes to every handler, so a handler sees any change an earlier
        /// handler made.
        /// </summary>
        public class ObjectFocusRequestDetail
        {
            SelneNiaCore.LinkedSDTIRecord _focusTo;
            public SelneNiaCore.LinkedSDTIRecord FocusTo
            {
                get { return _focusTo; }
                set { _focusTo = value; }
            }

            ObjectFocusHint _hint;
            public ObjectFocusHint Hint
            {
                get { return _hint; }
                set { _hint = value; }
            }

            /// <summary>
            /// No null check is made; focusTo may be null, which the notify method's log line
            /// tolerates.
            /// </summary>
            public ObjectFocusRequestDetail(SelneNiaCore.LinkedSDTIRecord focusTo, ObjectFocusHint hint)
            {
                _focusTo = focusTo;
                _hint = hint;
            }
        }

        public delegate void ObjectRefocusRequest(ObjectFocusRequestDetail details);
        public static event ObjectRefocusRequest ObjectRefocusRequest_Broadcast;
        /// <summary>
        /// Differs from the Info-level broadcasts in two ways: it traces at Debug level, and it
        /// does not yield between handlers.
        /// </summary>
        public static void ObjectRefocusRequest_Notify(ObjectFocusRequestDetail details)
        {
            try
            {
                using (Logger.CallEnder je = logX.DebugCall())
			    {
                    // Both details and details.FocusTo are checked before Name is read, so a null
                    // request or target logs an empty name instead of throwing; a record named
                    // Orders logs Navigate to: 'Orders'.
                    logX.Debug(string.Format("Navigate to: '{0}'"
                        , details != null && details.FocusTo != null ? details.FocusTo.Name : string.Empty));

				    //----------------------------------------
				    // if we have listeners
				    // fire off the event
				    //----------------------------------------
                    ObjectRefocusRequest invoker = ObjectRefocusRequest_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                        //----------------------------------------
					// loop through the listeners
					// calling each event handler
					//----------------------------------------
					foreach (ObjectRefocusRequest handler in invoker.GetInvocationList())
					{
						//----------------------------------------
						// call the handler directly, or
						// reroute the call across the UI thread
						//----------------------------------------
						System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
						// The same details instance is handed to every handler, directly or
						// through the marshalled call.
						if (target != null && target.InvokeRequired)
							target.Invoke(handler, new object[] { details });
						else
							handler(details);
					}
			    }
		    }
		    catch (Exception e)
		    {
				logX.Error(string.Format("SelneNia.Evt.ObjectRefocusRequest_Notify: {0}\n{1}\n{2}"
					, e.Message
					, e.StackTrace
					, e.Source));
		    }
		}

        /// <summary>
        /// The completion event below reuses this delegate, so start and completion handlers share
        /// one signature.
        /// </summary>
        public delegate void WizRegServerRequest(object sender);
        public static event WizRegServerRequest WizRegServerRequest_Broadcast;
        /// <summary>
        /// Blocking broadcast of a server-registration wizard request, passing the sender through.
        /// </summary>
        public static void WizRegServerRequest_Notify(object sender)
        {
            try
            {
                using (Logger.CallEnder je = logX.InfoCall())
                {
                    //----------------------------------------
                    // if we have listeners
                    // fire off the event
                    //----------------------------------------
                    WizRegServerRequest invoker = WizRegServerRequest_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                    //----------------------------------------
                    // loop through the listeners
                    // calling each event handler
                    //----------------------------------------
                    foreach (WizRegServerRequest handler in invoker.GetInvocationList())
                    {
                        //----------------------------------------
                        // call the handler directly, or
                        // reroute the call across the UI thread
                        //----------------------------------------
                        System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { sender });
                        else
                            handler(sender);

                        Thread.Sleep(0);
                    }
                }
            }
            catch (Exception e)
            {
                logX.Error(string.Format("SelneNia.Evt.WizRegServerRequest_Notify: {0}\n{1}\n{2}"
                    , e.Message
                    , e.StackTrace
                    , e.Source));
            }
        }

        /// <summary>
        /// A second event of the same delegate type with its own subscriber list; raising the
        /// request never raises this one, because each event has its own notify method.
        /// </summary>
        public static event WizRegServerRequest WizRegServerRequestComplete_Broadcast;
        /// <summary>
        /// Same loop as WizRegServerRequest_Notify, but over the completion subscribers only.
        /// </summary>
        public static void WizRegServerRequestComplete_Notify(object sender)
        {
            try
            {
                using (Logger.CallEnder je = logX.InfoCall())
                {
                    //----------------------------------------
                    // if we have listeners
                    // fire off the event
                    //----------------------------------------
                    WizRegServerRequest invoker = WizRegServerRequestComplete_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                    //----------------------------------------
                    // loop through the listeners
                    // calling each event handler
                    //----------------------------------------
                    foreach (WizRegServerRequest handler in invoker.GetInvocationList())
                    {
                        //----------------------------------------
                        // call the handler directly, or
                        // reroute the call across the UI thread
                        //----------------------------------------
                        System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { sender });
                        else
                            handler(sender);

                        Thread.Sleep(0);
                    }
                }
            }
            catch (Exception e)
            {
                logX.Error(string.Format("SelneNia.Evt.WizRegServerRequestComplete_Notify: {0}\n{1}\n{2}"
                    , e.Message
                    , e.StackTrace
                    , e.Source));
            }
        }

        /// <summary>
        /// Sender-only signature, shared with the completion event further down.
        /// </summary>
        public delegate void WizRegDBTableIndexRequest(object sender);
        public static event WizRegDBTableIndexRequest WizRegDBTableIndexRequest_Broadcast;
        /// <summary>
        /// Blocking broadcast of the table/index wizard request, with the usual per-handler
        /// marshalling and yield.
        /// </summary>
        public static void WizRegDBTableIndexRequest_Notify(object sender)
        {
            try
            {
                using (Logger.CallEnder je = logX.InfoCall())
                {
                    //----------------------------------------
                    // if we have listeners
                    // fire off the event
                    //----------------------------------------
                    WizRegDBTableIndexRequest invoker = WizRegDBTableIndexRequest_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                    //----------------------------------------
                    // loop through the listeners
                    // calling each event handler
                    //----------------------------------------
                    foreach (WizRegDBTableIndexRequest handler in invoker.GetInvocationList())
                    {
                        //----------------------------------------
                        // call the handler directly, or
                        // reroute the call across the UI thread
                        //----------------------------------------
                        System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { sender });
                        else
                            handler(sender);

                        Thread.Sleep(0);
                    }
                }
            }
            catch (Exception e)
            {
                logX.Error(string.Format("SelneNia.Evt.WizRegDBTableIndexRequest_Notify: {0}\n{1}\n{2}"
                    , e.Message
                    , e.StackTrace
                    , e.Source));
            }
        }

        /// <summary>
        /// Completion event for the table/index wizard, raised only by
        /// WizReqDBTableIndexRequestComplete_Notify.
        /// </summary>
        public static event WizRegDBTableIndexRequest WizRegDBTableIndexRequestComplete_Broadcast;
        /// <summary>
        /// Walks WizRegDBTableIndexRequestComplete_Broadcast, not the request event above, although
        /// both share a delegate type.
        /// </summary>
        public static void WizReqDBTableIndexRequestComplete_Notify(object sender)
        {
            try
            {
                using (Logger.CallEnder je = logX.InfoCall())
                {
                    //----------------------------------------
                    // if we have listeners
                    // fire off the event
                    //----------------------------------------
                    WizRegDBTableIndexRequest invoker = WizRegDBTableIndexRequestComplete_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                    //----------------------------------------
                    // loop through the listeners
                    // calling each event handler
                    //----------------------------------------
                    foreach (WizRegDBTableIndexRequest handler in invoker.GetInvocationList())
                    {
                        //----------------------------------------
                        // call the handler directly, or
                        // reroute the call across the UI thread
                        //----------------------------------------
                        System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { sender });
                        else
                            handler(sender);

                        Thread.Sleep(0);
                    }
                }
            }
            catch (Exception e)
            {
                logX.Error(string.Format("SelneNia.Evt.WizReqDBTableIndexRequestComplete_Notify: {0}\n{1}\n{2}"
                    , e.Message
                    , e.StackTrace
                    , e.Source));
            }
        }

        /// <summary>
        /// Handlers of this delegate receive only a sender.
        /// </summary>
        public delegate void WizDefraggerAnalyzeRequest(object sender);
        public static event WizDefraggerAnalyzeRequest WizDefraggerAnalyzeRequest_Broadcast;
        /// <summary>
        /// Blocking broadcast to analyze-request handlers, passing the sender through.
        /// </summary>
        public static void WizDefraggerAnalyzeRequest_Notify(object sender, DataRow row)
        {
            try
            {
                using (Logger.CallEnder je = logX.InfoCall())
                {
                    //----------------------------------------
                    // if we have listeners
                    // fire off the event
                    //----------------------------------------
                    WizDefraggerAnalyzeRequest invoker = WizDefraggerAnalyzeRequest_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                    //----------------------------------------
                    // loop through the listeners
                    // calling each event handler
                    //----------------------------------------
                    foreach (WizDefraggerAnalyzeRequest handler in invoker.GetInvocationList())
                    {
                        //----------------------------------------
                        // call the handler directly, or
                        // reroute the call across the UI thread
                        //----------------------------------------
                        System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { sender });
                        else
                            handler(sender);

                        Thread.Sleep(0);
                    }
                }
            }
            catch (Exception e)
            {
                logX.Error(string.Format("SelneNia.Evt.WizDefraggerAnalyzeRequest_Notify: {0}\n{1}\n{2}"
                    , e.Message
                    , e.StackTrace
                    , e.Source));
            }
        }

        public delegate void WizDefraggerRunRequest(object sender);
        public static event WizDefraggerRunRequest WizDefraggerRunRequest_Broadcast;
        /// <summary>
        /// Blocking broadcast to run-request handlers, passing the sender through in the same way
        /// as the analyze request.
        /// </summary>
        public static void WizDefraggerRunRequest_Notify(object sender, DataRow row)
        {
            try
            {
                using (Logger.CallEnder je = logX.InfoCall())
                {
                    //----------------------------------------
                    // if we have listeners
                    // fire off the event
                    //----------------------------------------
                    WizDefraggerRunRequest invoker = WizDefraggerRunRequest_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                    //----------------------------------------
                    // loop through the listeners
                    // calling each event handler
                    //----------------------------------------
                    foreach (WizDefraggerRunRequest handler in invoker.GetInvocationList())
                    {
                        //----------------------------------------
                        // call the handler directly, or
                        // reroute the call across the UI thread
                        //----------------------------------------
                        System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { sender });
                        else
                            handler(sender);

                        Thread.Sleep(0);
                    }
                }
            }
            catch (Exception e)
            {
                logX.Error(string.Format("SelneNia.Evt.WizDefraggerRunRequest_Notify: {0}\n{1}\n{2}"
                    , e.Message
                    , e.StackTrace
                    , e.Source));
            }
        }

		/// <summary>
		/// Status-bar payload built by StatusBusy, StatusReset and StatusProgress or by callers
		/// directly. Status says what kind of update is requested, and StatusText and
		/// ProgressToward100 carry its data.
		/// </summary>
		public class StatusBarRequestDetail :  IDisposable
		{
			/// <summary>
			/// The values are powers of two, so they can be OR-ed together: Reset | TextUpdate is
			/// 3, and (Status &amp; Stat.TextUpdate) != 0 tests one bit. The helpers below always
			/// send a single value.
			/// </summary>
			[Flags]
			public enum Stat { Reset = 1, TextUpdate = 2, ProgressUpdate = 4 };

			/// <summary>
			/// Set by Dispose; the finalizer reads it to decide whether to call Dispose.
			/// </summary>
			bool disposed = false;
			/// <summary>
			/// Records that Dispose ran and takes the object off the finalizer queue; it releases
			/// nothing else.
			/// </summary>
			public void Dispose()
			{
				System.GC.SuppressFinalize(this);
				disposed = true;
			}
			/// <summary>
			/// Runs only if Dispose was never called, because Dispose suppresses finalization.
			/// </summary>
			~StatusBarRequestDetail()
			{
				if (!disposed)
					Dispose();
			}

			/// <summary>
			/// Defaults to false, and every helper in this class passes false.
			/// </summary>
			private bool canCancel;
			public bool CanCancel
			{
				get { return canCancel; }
				set { canCancel = value; }
			}
			/// <summary>
			/// Starts as an empty string rather than null, so a reader needs no null check unless a
			/// caller assigns null.
			/// </summary>
			private string statusText = string.Empty;
			public string StatusText
			{
				get { return statusText; }
				set { statusText = value; }
			}
			/// <summary>
			/// No range check is made; the value is stored as given, so numbers outside 0 to 100
			/// reach handlers unchanged.
			/// </summary>
			private int progressToward100 = 0;
			public int ProgressToward100
			{
				get { return progressToward100; }
				set { progressToward100 = value; }
			}
			/// <summary>
			/// Every constructor overwrites this default, because each one requires a Stat.
			/// </summary>
			Stat statusStatus = Stat.Reset;
			public Stat Status
			{
				get { return statusStatus; }
				set { statusStatus = value; }
			}

			/// <summary>
			/// Base constructor: sets the status and the cancel flag, leaving the text empty and
			/// the progress at 0 unless a longer overload sets them.
			/// </summary>
			public StatusBarRequestDetail(string name, Stat statusStatus, bool canCancel)
			{
				this.statusStatus = statusStatus;
				this.canCancel = canCancel;
			}
            /// <summary>
            /// Chains to the three-argument constructor first, then sets the text.
            /// </summary>
            public StatusBarRequestDetail(string name, Stat statusStatus, bool canCancel, string statusText)
                : this(name, statusStatus, canCancel)
			{
				this.statusText = statusText;
			}
            /// <summary>
            /// Chains through the four-argument form, so the steps run in order: status and cancel
            /// flag, then text, then progress.
            /// </summary>
            public StatusBarRequestDetail(string name, Stat statusStatus, bool canCancel, string statusText, int progressToward100)
                : this(name, statusStatus, canCancel, statusText)
			{
				this.progressToward100 = progressToward100;
			}
		}

		/// <summary>
		/// Each update reaches handlers as a single StatusBarRequestDetail.
		/// </summary>
		public delegate void ShellRequestStatusUpdate(StatusBarRequestDetail details);
        public static bool ApplicationExiting = false;
        public static event ShellRequestStatusUpdate ShellRequestStatusUpdate_Broadcast;
		/// <summary>
		/// Sends a text update with five leading spaces added: StatusBusy(n, "Loading") sends
		/// StatusText "     Loading" with Stat.TextUpdate and cancel off.
		/// </summary>
		public static void StatusBusy(string name, string doingWhat)
		{
			ShellRequestStatusUpdate_Notify(new StatusBarRequestDetail(name, SelneNia.Core.Evt.StatusBarRequestDetail.Stat.TextUpdate, false, "     " + doingWhat));
		}
		/// <summary>
		/// Sends Reset with no text argument, so handlers see an empty StatusText and progress 0
		/// from the property defaults.
		/// </summary>
		public static void StatusReset(string name)
		{
			ShellRequestStatusUpdate_Notify(new StatusBarRequestDetail(name, SelneNia.Core.Evt.StatusBarRequestDetail.Stat.Reset, false));
		}
		/// <summary>
		/// Sends ProgressUpdate with empty text, placing newProgressCount in ProgressToward100 as
		/// given; 40 yields ProgressToward100 = 40.
		/// </summary>
		public static void StatusProgress(string name, int newProgressCount)
		{
			ShellRequestStatusUpdate_Notify(new StatusBarRequestDetail(name, SelneNia.Core.Evt.StatusBarRequestDetail.Stat.ProgressUpdate, false, "", newProgressCount));
		}
		/// <summary>
		/// Unlike the other broadcasts there is no entry/exit trace here, so frequent progress
		/// updates add no trace records; only failures are logged.
		/// </summary>
		public static void ShellRequestStatusUpdate_Notify(StatusBarRequestDetail details)
		{
			try
			{
				//----------------------------------------
				// if we have listeners
				// fire off the event
				//----------------------------------------
				ShellRequestStatusUpdate invoker = ShellRequestStatusUpdate_Broadcast;
				if (invoker == null)
					return;// no listeners
				//----------------------------------------
				// loop through the listeners
				// calling each event handler
				//----------------------------------------
				foreach (ShellRequestStatusUpdate handler in invoker.GetInvocationList())
				{
					//----------------------------------------
					// call the handler directly, or
					// reroute the call across the UI thread
					//----------------------------------------
					System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
					// BeginInvoke posts the handler to the UI thread and returns at once, so a
					// worker reporting progress never waits for the UI. The handler may run after
					// this method returns, so the caller must not change details afterwards. An
					// exception from a posted handler surfaces on the UI thread, not in this
					// catch.
					if (target != null && target.InvokeRequired)
						target.BeginInvoke(handler, new object[] { details });
					else
						handler(details);

					// Called after every handler, whether the handler was posted or run directly.
					Lox.SpinToWin();
				}
			}
			catch (Exception e)
			{
				logX.Error(string.Format("SelneNia.Evt.ShellRequestStatusUpdate_Notify: {0}\n{1}\n{2}"
					, e.Message, e.StackTrace, e.Source));
			}
		}

		public delegate void BalloonPopRequest(object sender);
		public static event BalloonPopRequest BalloonPopRequest_Broadcast;
		/// <summary>
		/// Traces at Debug level and otherwise behaves like the blocking Info-level broadcasts,
		/// including the yield after each handler.
		/// </summary>
		public static void BalloonPopRequest_Notify(object sender)
		{
			try
			{
                using (Logger.CallEnder et = logX.DebugCall())
                {
                    //----------------------------------------
                    // if we have listeners
                    // fire off the event
                    //----------------------------------------
					BalloonPopRequest invoker = BalloonPopRequest_Broadcast;
                    if (invoker == null)
                        return;// no listeners
                        //----------------------------------------
                    // loop through the listeners
                    // calling each event handler
                    //----------------------------------------
                    foreach (BalloonPopRequest handler in invoker.GetInvocationList())
                    {
                        //----------------------------------------
                        // call the handler directly, or
                        // reroute the call across the UI thread
                        //----------------------------------------
                        System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
                        // Invoke blocks here, so the sender waits until any marshalled handler has
                        // finished.
                        if (target != null && target.InvokeRequired)
                            target.Invoke(handler, new object[] { sender });
                        else
                            handler(sender);

                        Thread.Sleep(0);
                    }
                }
            }
            catch (Exception e)
            {
                logX.Error(string.Format("SelneNia.Evt.BalloonPopRequest_Notify: {0}\n{1}\n{2}"
                    , e.Message
                    , e.StackTrace
                    , e.Source));
            }
		}

		#endregion

		#region SDTI events and delegates

		/// <summary>
		/// Shared parameterless delegate for both tree events below.
		/// </summary>
		public delegate void GenericInvoke();

        /// <summary>
        /// Unlike the other events this one has no _Broadcast suffix; subscribers attach to
        /// ReloadTree itself.
        /// </summary>
        public static event GenericInvoke ReloadTree;
        /// <summary>
        /// Blocking broadcast without the Sleep(0) yield between handlers.
        /// </summary>
        public static void ReloadTree_Notify()
		{
			try
			{
				using (Logger.CallEnder je = logX.InfoCall())
				{
					//----------------------------------------
					// if we have listeners
					// fire off the event
					//----------------------------------------
                    GenericInvoke invoker = ReloadTree;
					if (invoker == null)
						return;// no listeners
					//----------------------------------------
					// loop through the listeners
					// calling each event handler
					//----------------------------------------
					foreach (GenericInvoke handler in invoker.GetInvocationList())
					{
						//----------------------------------------
						// call the handler directly, or
						// reroute the call across the UI thread
						//----------------------------------------
						System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
						// A null argument array is accepted for a parameterless delegate, so no
						// empty array is built.
						if (target != null && target.InvokeRequired)
							target.Invoke(handler, null);
						else
							handler();
					}
				}
			}
			catch (Exception e)
			{
				logX.Error(string.Format("SelneNia.Evt.SDTIAdded_Notify: {0}\n{1}\n{2}"
					, e.Message, e.StackTrace, e.Source));
			}
		}

        public static event GenericInvoke RefreshSDTICounts_Broadcast;
        /// <summary>
        /// Works the same way as ReloadTree_Notify, but over its own subscriber list.
        /// </summary>
        public static void RefreshSDTICounts_Notify()
		{
			try
			{
				using (Logger.CallEnder je = logX.InfoCall())
				{
					//----------------------------------------
					// if we have listeners
					// fire off the event
					//----------------------------------------
                    GenericInvoke invoker = RefreshSDTICounts_Broadcast;
					if (invoker == null)
						return;// no listeners
					//----------------------------------------
					// loop through the listeners
					// calling each event handler
					//----------------------------------------
					foreach (GenericInvoke handler in invoker.GetInvocationList())
					{
						//----------------------------------------
						// call the handler directly, or
						// reroute the call across the UI thread
						//----------------------------------------
						System.ComponentModel.ISynchronizeInvoke target = handler.Target as System.ComponentModel.ISynchronizeInvoke;
						// As in ReloadTree_Notify, each control-owned handler finishes on its UI
						// thread before the next handler is considered.
						if (target != null && target.InvokeRequired)
							target.Invoke(handler, null);
						else
							handler();
					}
				}
			}
			catch (Exception e)
			{
				logX.Error(string.Format("SelneNia.Evt.RefreshUI_Notify: {0}\n{1}\n{2}"
					, e.Message, e.StackTrace, e.Source));
			}
		}

        #endregion

		#region Misc

		/// <summary>
		/// Takes a single object, so it matches the WaitCallback signature. state must be an
		/// object[] holding the name string at index 0 and a boxed int at index 1; new object[] {
		/// "scan", 40 } becomes StatusProgress("scan", 40).
		/// </summary>
		public static void StatusProgress_Synchronized(object state)
		{
			// A state that is not an object[] or that has fewer than two items throws here, and
			// nothing in this method catches the exception.
			object[] stateArray = (object[])state;
			// Index 1 must hold a boxed int exactly; a boxed long or short fails the unboxing
			// cast.
			StatusProgress((string)stateArray[0], (int)stateArray[1]);
		}

		#endregion
	}

}
