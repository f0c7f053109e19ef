/*
 * Loads, once per process and on a worker thread, the e-mail addresses of person accounts in the
 * current user's directory domain, then hands out filtered copies of them. The first call to
 * GetEmailList starts the load and returns an empty list, as do any calls made while the load
 * runs. When the load ends, LoadEmailList_Complete fires, and later calls return the cached list
 * minus the ignored addresses. The _lock field guards the _inProgress and _isComplete flags that
 * order these steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.DirectoryServices;
using SelneNiaCore;
using System.Threading;

namespace SelneNia.ActiveDirectory {
    public class ActiveDirectoryHelper {

        #region Delegates
        public delegate void GenericInvoke();

        private static GenericInvoke _loadEmailListComplete;
        public static event GenericInvoke LoadEmailList_Complete {
            // Synchronized on static accessors locks on the type, so subscriptions made from
            // several threads at once don't lose each other.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add    { _loadEmailListComplete += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _loadEmailListComplete -= value; }
        }

        #endregion

        private static object _lock                 = new Object();
        private static bool   _inProgress           = false;
        private static bool   _isComplete           = false;
        private static List<string> _emaillist      = new List<string>();

        private ActiveDirectoryHelper() { }

        public static List<string> GetEmailList(List<string> ignoreEmails) {
            List<string> result = new List<string>();

            lock (_lock) {
                // A load is running, so the caller gets an empty list and must wait for
                // LoadEmailList_Complete and then ask again.
                if (_inProgress) {
                    return result;
                }

                if (_isComplete) {
                    if (0 >= ignoreEmails.Count) {
                        result.AddRange(_emaillist);
                    }
                    else {
                        Dictionary<string, bool> ignores = new Dictionary<string, bool>(StringComparer.CurrentCultureIgnoreCase);
                        foreach (string ignoreEmail in ignoreEmails) {
                            ignores[ignoreEmail] = true;
                        }

                        result.Capacity = _emaillist.Count;
                        foreach (string email in _emaillist) {
                            if (!ignores.ContainsKey(email)) {
                                result.Add(email);
                            }
                        }
                    }

                    return result;
                }

                // Marking the load as running before the lock is released stops concurrent callers
                // from starting a second thread; this call still returns the empty list.
                _inProgress = true;
                Thread t = new Thread(new ThreadStart(LoadEmailList));
                t.Start();
            }

            return result;
        }


        private static void LoadEmailList() {
            try {
                using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + Environment.UserDomainName))
                using (DirectorySearcher dSearch = new DirectorySearcher(entry)) {

                    // The filter matches only person user objects that have a mail attribute, and only
                    // the first mail value of each is kept.
                    dSearch.Filter = " (&(objectClass=user)(objectCategory=person)(mail=*)) ";

                    using (SearchResultCollection sResults = dSearch.FindAll()) {
                        foreach (SearchResult sResultSet in sResults) {
                            if (sResultSet.Properties.Contains("mail")) {
                                _emaillist.Add(sResultSet.Properties["mail"][0].ToString());
                            }
                        }
                    }
                }
            }
            catch(Exception ex) {
                ExceptionLogger.Log("LoadEmailList()", ex);
            }

            // This is reached after success or after a logged failure, so the list is marked
            // complete either way and is never loaded again in this process.
            lock (_lock) {
                _isComplete = true;
                _inProgress = false;
            }

            LoadEmailList_Notify();
        }

        private static void LoadEmailList_Notify() {
            try {
                // Copying to a local means a handler removed on another thread can't turn the
                // field null between the check and the loop.
                GenericInvoke evt = _loadEmailListComplete;
                if (null == evt) {
                    return;
                }

                foreach (GenericInvoke invoker in evt.GetInvocationList()) {
                    ISynchronizeInvoke syncInvoke = invoker.Target as ISynchronizeInvoke;

                    // Subscribers whose target is a control or form are called synchronously on
                    // that object's thread, and others run on the worker thread. An exception from
                    // any handler is logged and ends the loop.
                    if (null != syncInvoke && syncInvoke.InvokeRequired) {
                        syncInvoke.Invoke(invoker, null);
                    }
                    else {
                        invoker();
                    }
                }
            }
            catch (Exception ex) {
                ExceptionLogger.Log("LoadEmailList_Notify()", ex);
            }
        }
    }
}
