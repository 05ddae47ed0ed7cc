/*
 * Keeps a cache of Outlook contact folders and answers phone-number lookups against it, while two
 * background threads keep that cache current. After Initialize stores the MAPI namespace and
 * creates the worker threads, StartMainThread runs MainThreadHandler. That handler records default
 * folders to skip, walks the folder tree into m_folders, loads contacts and starts per-folder
 * monitoring. It then starts the contacts thread, which runs ReloadContacts periodically, and the
 * folder thread, which runs UpdateContactFolders periodically. Every read or change of m_folders
 * goes through a ReaderWriterLock with a five-second acquire timeout, and the volatile
 * m_operationsEnabled flag lets lookups and stop requests cut long loops short.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;

using log4net;

using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

using DALTEDOR.Plugin.Resources;
using DALTEDOR.Plugin.Properties;

namespace DALTEDOR.Plugin
{
  /// <summary>
  /// Outlook contact change monitor
  /// </summary>
  public class ContactMonitor
  {
    /// <summary>
    /// Assigned by the private constructor, so it is only set once Instance has been read.
    /// </summary>
    private static log4net.ILog s_logger;
    /// <summary>
    /// Created on the first read of Instance; the private constructor leaves no other way to build
    /// the object.
    /// </summary>
    private static ContactMonitor s_monitor = null;
    private Application m_application = null;
    private NameSpace m_namespace = null;
    /// <summary>
    /// Created and started by StartMainThread; StopMainThread reads its state, so StartMainThread
    /// has to run first.
    /// </summary>
    private Thread m_mainThread;
    /// <summary>
    /// Created in Initialize but not started until StartContactsMonitoring; a Thread can be started
    /// only once, so a stopped worker cannot be restarted with the same object.
    /// </summary>
    private Thread m_contactsThread = null;
    private Thread m_folderThread = null;
    /// <summary>
    /// Set by StopContactsMonitoring and exposed through Stop; it is volatile so a thread reading
    /// Stop sees the write without taking a lock.
    /// </summary>
    private volatile bool m_stop;
    /// <summary>
    /// Defaults that the constructor may lengthen from settings; a configured value below five
    /// minutes is ignored.
    /// </summary>
    private readonly TimeSpan m_contactsInterval = TimeSpan.FromMinutes(5d);
    private readonly TimeSpan m_foldersInterval = TimeSpan.FromMinutes(5d);
    /// <summary>
    /// Maximum wait for AcquireReaderLock and AcquireWriterLock; when it elapses, ReaderWriterLock
    /// throws ApplicationException, which each caller here catches and logs.
    /// </summary>
    private readonly TimeSpan c_rwFoldersLockInterval = TimeSpan.FromSeconds(5d);
    private Folder m_folder = new Folder();
    /// <summary>
    /// Cache of contact folders keyed by Folder.CreateKey of entry id and store id, so the same
    /// entry id in two stores gives two entries; guarded by m_rwFoldersLock.
    /// </summary>
    private Dictionary<string, Folder> m_folders = new Dictionary<string, Folder>();
    private Object m_foldersSyncRoot = new Object();
    /// <summary>
    /// Manual-reset events that end the worker loops: once Set they stay signalled, so every later
    /// WaitOne returns true at once. Each is Reset just before its thread starts.
    /// </summary>
    private EventWaitHandle m_contactsEvent = new ManualResetEvent(false);
    private EventWaitHandle m_folderEvent = new ManualResetEvent(false);
    /// <summary>
    /// Cleared by the stop methods and, for the length of a lookup, by the find methods; the folder
    /// loops test it on each step and stop early while it is false.
    /// </summary>
    private volatile bool m_operationsEnabled = true;
    /// <summary>
    /// Filled by the NameSpace and MAPIFolder overloads of GetContactFolders with contact-folder
    /// COM objects that are kept rather than released.
    /// </summary>
    private ArrayList m_list = new ArrayList();
    /// <summary>
    /// Entry ids of default folders that the traversals skip together with their subfolders; filled
    /// in MainThreadHandler before the first traversal.
    /// </summary>
    private List<string> m_disabledFoldersIds = new List<string>();
    /// <summary>
    /// Guards m_folders: readers share it, while the traversals that add or remove folders take it
    /// for write.
    /// </summary>
    private ReaderWriterLock m_rwFoldersLock = new ReaderWriterLock();

    /// <summary>
    /// Constructor
    /// </summary>
    private ContactMonitor()
    {
      s_logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
      if(s_logger.IsDebugEnabled) s_logger.Debug("Constructor");
      try
      {
        // A configured interval is used only when it is at least five minutes: 10 minutes replaces
        // the default, while 2 minutes leaves five minutes in place. The readonly fields may still
        // be assigned here because this is the constructor.
        if(Settings.Default.ContactsInterval.CompareTo(TimeSpan.FromMinutes(5d)) >= 0)
          m_contactsInterval = Settings.Default.ContactsInterval;
        if(Settings.Default.FoldersInterval.CompareTo(TimeSpan.FromMinutes(5d)) >= 0)
          m_foldersInterval = Settings.Default.FoldersInterval;
      }
      catch(Exception exc)
      {
        // A failure while reading settings is only logged, and the five-minute defaults stay.
        if(s_logger.IsDebugEnabled) s_logger.Debug(exc);
      }
    }

    /// <summary>
    /// Initilization method
    /// </summary>
    /// <param name="application">Outlook application</param>
    public void Initialize(Object application)
    {
      if(s_logger.IsDebugEnabled) s_logger.Debug("Initialize");
      try
      {
        // If the argument is not an Outlook Application, the as cast gives null and the next call
        // throws NullReferenceException. The catch logs it, and the namespace and threads stay
        // unset.
        m_application = application as Application;
        m_namespace = m_application.GetNamespace("MAPI");
        // The threads are only created here. StartContactsMonitoring and StartFolderMonitoring
        // start them, so Initialize must run before those methods and before StartMainThread.
        m_contactsThread = new Thread(ContactsThreadHandler);
        m_contactsThread.Name = "Contacts Thread";
        m_folderThread = new Thread(FolderThreadHandler);
        m_folderThread.Name = "Folder Thread";
      }
      catch(Exception exc)
      {
        if(s_logger.IsDebugEnabled) s_logger.Debug(exc);
      }
    }

    /// <summary>
    /// Cleanup
    /// </summary>
    public void Finalize()
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("Finalize");
      try
      {
        // Takes the writer lock so that no reader iterates m_folders while each folder is
        // finalized and the cache is emptied.
        LockReaderWriterLock(true);

        foreach(Folder f in m_folders.Values)
          f.Finalize();
        m_folders.Clear();
        
        UnlockReaderWriterLock(true);

        // The namespace obtained in Initialize is released last, after the cached folders have
        // been finalized.
        Marshal.ReleaseComObject(m_namespace);
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
    }

    /// <summary>
    /// Locks the read / write lock
    /// </summary>
    /// <param name="forWrite">A value indicating whether write lock should be obtained</param>
    public void LockReaderWriterLock(bool forWrite)
    {
      // The timestamps use an ISO 8601 style pattern with seven fraction digits and the K offset,
      // so the wait for a lock can be read from the log by comparing the locking and locked lines.
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("LockReaderWriterLock: locking, forWrite = {0}, time = {1}", forWrite, DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));
      // Readers share the lock, and a writer waits until all readers leave. A thread that already
      // holds the writer lock may take either lock again, which the recursive UpdateContactFolders
      // relies on when it relocks for write during its traversal.
      if(forWrite)
        m_rwFoldersLock.AcquireWriterLock(c_rwFoldersLockInterval);
      else
        m_rwFoldersLock.AcquireReaderLock(c_rwFoldersLockInterval);
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("LockReaderWriterLock: locked, forWrite = {0}, time = {1}", forWrite, DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));
    }

    /// <summary>
    /// Unlocks the read / write lock
    /// </summary>
    /// <param name="forWrite">A value indicating whether write lock should be obtained</param>
    public void UnlockReaderWriterLock(bool forWrite)
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("UnlockReaderWriterLock: unlocking, forWrite = {0}, time = {1}", forWrite, DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));
      // Must match the kind of lock taken in LockReaderWriterLock; releasing a lock the thread
      // does not hold makes ReaderWriterLock throw ApplicationException.
      if(forWrite)
        m_rwFoldersLock.ReleaseWriterLock();
      else
        m_rwFoldersLock.ReleaseReaderLock();
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("UnlockReaderWriterLock: unlocked, forWrite = {0}, time = {1}", forWrite, DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));
    }

    /// <summary>
    /// Starts main thread.
    /// </summary>
    public void StartMainThread()
    {
      if(s_logger.IsDebugEnabled) s_logger.Debug("StartMainThread");
      // Runs MainThreadHandler on a new thread, so the folder walk and the first contact load do
      // not block the caller.
      m_mainThread = new Thread(MainThreadHandler);
      m_mainThread.Start();
    }

    /// <summary>
    /// Stops main thread.
    /// </summary>
    public void StopMainThread()
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("StopMainThread: m_mainThread.ThreadState = {0}", m_mainThread.ThreadState);
    }

    /// <summary>
    /// Starts monitoring contacts.
    /// </summary>
    public void StartMonitoring()
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("StartMonitoring");
      try
      {
        // A reader lock is enough because the dictionary itself is not changed here, only the
        // monitoring state of each Folder.
        LockReaderWriterLock(false);
        try
        {
          // Skipped while a lookup or a stop request has cleared the flag.
          if(this.OperationsEnabled)
          {
            foreach(Folder folder in m_folders.Values)
              folder.StartMonitoring();
          }
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }
        finally
        {
          UnlockReaderWriterLock(false);
        }
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
    }

    /// <summary>
    /// Stops monitoring contacts.
    /// </summary>
    public void StopMonitoring()
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("StopMonitoring");
      try
      {
        LockReaderWriterLock(false);
        try
        {
          // Unlike StartMonitoring, this loop runs even when OperationsEnabled is false, so
          // folders can still be stopped after a stop request has cleared the flag.
          foreach(Folder folder in m_folders.Values)
            folder.StopMonitoring();
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }
        finally
        {
          UnlockReaderWriterLock(false);
        }
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
    }

    /// <summary>
    /// Adds disabled folder to the list of disabled folders.
    /// </summary>
    /// <param name="type">Folder type</param>
    private void AddDisabledFolderEntryId(Outlook.OlDefaultFolders type)
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("AdddisabledfolderEntryId: type = {0}", type);
      try
      {
        // GetDefaultFolder throws COMException when the store has no folder of that type; the
        // catch logs it, and the list then lacks that id.
        Outlook.MAPIFolder folder = m_namespace.GetDefaultFolder(type);
        if(null != folder)
          m_disabledFoldersIds.Add(folder.EntryID);
        // The folder object is released right after its EntryID is copied, so no reference to the
        // default folder is kept.
        if(Marshal.IsComObject(folder)) Marshal.ReleaseComObject(folder);
      }
      catch(COMException comExc)
      {
        MAPIErrorCode error = new MAPIErrorCode(comExc);
        // The not-found case gets an extra readable message before the raw exception is logged.
        if(error.Code == MAPIErrorCode.MAPI_E_NOT_FOUND && s_logger.IsErrorEnabled)
        {
          s_logger.ErrorFormat("Folder with type {0} does not exist.", type);
        }
        if(s_logger.IsErrorEnabled) s_logger.Error(comExc);
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
    }

    /// <summary>
    /// Main thread handler
    /// </summary>
    /// <param name="args">Parameters</param>
    private void MainThreadHandler(Object args)
    {
      if(s_logger.IsDebugEnabled) s_logger.Debug("MainThreadHandler starts");

      // The disabled ids are collected first because both traversals check them before descending
      // into a folder.
      try
      {
        //Add Sync Issues
        AddDisabledFolderEntryId(OlDefaultFolders.olFolderSyncIssues);
        //Add Server Failures
        AddDisabledFolderEntryId(OlDefaultFolders.olFolderServerFailures);
        //Add Sent Items
        AddDisabledFolderEntryId(OlDefaultFolders.olFolderSentMail);
        //Add Local Failures
        AddDisabledFolderEntryId(OlDefaultFolders.olFolderLocalFailures);
        //Add deleted items
        AddDisabledFolderEntryId(OlDefaultFolders.olFolderDeletedItems);

        // Calls the public overload, which clears m_folders and refills it under the writer lock.
        GetContactFolders();
        if(s_logger.IsDebugEnabled)
          s_logger.DebugFormat("MainThreadHandler: folder tree\n{0}", m_folder.ToString());

        // Loads contacts for all folders once at start, instead of waiting a full interval for the
        // contacts thread.
        ReloadContacts();
        StartMonitoring();

        // The workers start only after this first load, so their first pass comes one interval
        // later. An exception earlier in this block skips starting them.
        Instance.StartContactsMonitoring();
        Instance.StartFolderMonitoring();
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }

      if(s_logger.IsDebugEnabled) s_logger.Debug("MainThreadHandler ends");
    }

    #region Contacts monitoring thread

    /// <summary>
    /// Starts the new thread which handles changes in contact folder.
    /// </summary>
    public void StartContactsMonitoring()
    {
      if(s_logger.IsDebugEnabled) s_logger.Debug("StartContactsMonitoring");
      try
      {
        // Clears a signal left by an earlier stop so the loop does not end at once; calling Start
        // on a thread that has already started throws ThreadStateException, which is logged here.
        m_contactsEvent.Reset();
        m_contactsThread.Start();
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
    }

    /// <summary>
    /// Stop monitoring thread
    /// </summary>
    public void StopContactsMonitoring()
    {
      if(s_logger.IsDebugEnabled) s_logger.Debug("StopContactsMonitoring");
      try
      {
        // A reader lock is held through the join below. The contacts thread's ReloadContacts also
        // takes only a reader lock, so it can finish its pass while this method waits.
        LockReaderWriterLock(false);
        try
        {
          // Turn off monitoring for all folders
          foreach(Folder folder in m_folders.Values)
            folder.LoadingEnabled = false;
          // Set flags to stop
          m_operationsEnabled = false;
          // Clearing OperationsEnabled makes a ReloadContacts pass in progress stop after its
          // current folder.
          m_stop = true;
          // Wait for thread to stop
          m_contactsEvent.Set();
          // Join and Abort need a started thread, so a thread that was never started is left
          // alone.
          if(m_contactsThread.ThreadState != ThreadState.Unstarted)
          {
            // Waits up to 5000 ms, that is five seconds; a thread still running after that is
            // aborted.
            m_contactsThread.Join(5000);
            if(m_contactsThread.ThreadState != ThreadState.Stopped)
            {
              if(s_logger.IsErrorEnabled) s_logger.Error("StopFolderMonitoring: m_contactsThread was not stopped properly! It will be aborted.");
              m_contactsThread.Abort();
            }
          }
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }
        finally
        {
          UnlockReaderWriterLock(false);
        }
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("StopContactsMonitoring ends");
    }

    /// <summary>
    /// Monitoring thread
    /// </summary>
    /// <param name="args">Arguments passed to thread</param>
    private void ContactsThreadHandler(Object args)
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("ContactsThreadHandler");
      try
      {
        // WaitOne returns false when the interval passes without a signal, so the body runs once
        // per interval until m_contactsEvent is set. With the default, reloads happen about every
        // five minutes plus the time each reload takes.
        while(!m_contactsEvent.WaitOne(m_contactsInterval, true))
        {
          ReloadContacts();
        }
      }
      catch(Exception exc)
      {
        // The catch sits outside the loop, so an exception that escapes ReloadContacts ends the
        // thread's polling for good.
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("ContactsThreadHandler: ends");
    }

    /// <summary>
    /// Reloads contacts if needed.
    /// </summary>
    private void ReloadContacts()
    {
      if(s_logger.IsDebugEnabled) s_logger.Debug("ReloadContacts");
      try
      {
        LockReaderWriterLock(false);
        try
        {
          // The flag is checked before the loop and again for each folder, so a lookup or stop
          // request cuts the pass short after the current folder.
          if(this.OperationsEnabled)
          {
            foreach(Folder folder in m_folders.Values)
            {
              if(!this.OperationsEnabled)
                break;
              // Whether a folder is reloaded is decided by the Folder itself through
              // ContactsReloadNeeded.
              if(folder.ContactsReloadNeeded)
              {
                if(s_logger.IsDebugEnabled) s_logger.DebugFormat("Folder has to be reloaded: name = {0}",folder.Name);
                folder.ReloadContacts();
              }
            }
          }
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }
        finally
        {
          UnlockReaderWriterLock(false);
        }
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
    }

    #endregion

    #region Folder monitoring thread

    /// <summary>
    /// Starts monitoring folders.
    /// </summary>
    public void StartFolderMonitoring()
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("StartFolderMonitoring");
      // Unlike StartContactsMonitoring there is no catch here, so a second call lets the
      // ThreadStateException from Start reach the caller.
      m_folderEvent.Reset();
      m_folderThread.Start();
    }

    /// <summary>
    /// Stops monitoring folders.
    /// </summary>
    public void StopFolderMonitoring()
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("StopFolderMonitoring");
      try
      {
        // Clearing the flag makes an UpdateContactFolders pass in progress stop at its next check,
        // so the thread can get back to WaitOne and see the signal within the five-second join.
        m_operationsEnabled = false;
        m_folderEvent.Set();
        if(m_folderThread.ThreadState != ThreadState.Unstarted)
        {
          m_folderThread.Join(5000);
          if(m_folderThread.ThreadState != ThreadState.Stopped)
          {
            if(s_logger.IsErrorEnabled) s_logger.Error("StopFolderMonitoring: m_folderThread was not stopped properly! It will be aborted.");
            m_folderThread.Abort();
          }
        }
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("StopFolderMonitoring ends");
    }

    /// <summary>
    /// On each folder interval it rescans the tree and then calls StartMonitoring for all cached
    /// folders, which includes any folders the rescan has just added. An exception in one pass is
    /// logged and the loop continues.
    /// </summary>
    private void FolderThreadHandler(Object args)
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("FolderThreadHandler: starts");
      while(!m_folderEvent.WaitOne(m_foldersInterval, true))
      {
        if(s_logger.IsDebugEnabled) s_logger.Debug("FolderThreadHandler: loop");
        try
        {
          UpdateContactFolders();
          StartMonitoring();
          if(s_logger.IsDebugEnabled)
            s_logger.DebugFormat("FolderThreadHandler: updated tree\n{0}", m_folder.ToString());
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }
      }
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("FolderThreadHandler: ends");
    }

    /// <summary>
    /// Traverses all Outlook folders and prepares list of contact folders.
    /// </summary>
    public void GetContactFolders()
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("GetContactFolders");
      try
      {
        // The cache is cleared and rebuilt inside one writer-lock section, so readers see it
        // either before or after the rebuild, never half-filled.
        LockReaderWriterLock(true);
        try
        {
          m_folders.Clear();
          GetContactFolders(m_namespace.Folders);
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }
        finally
        {
          UnlockReaderWriterLock(true);
        }

        // The debug listing runs under a separate reader lock after the writer lock has been
        // released.
        LockReaderWriterLock(false);
        try
        {
          if(s_logger.IsDebugEnabled)
          {
            foreach(Folder folder in m_folders.Values)
              s_logger.DebugFormat("GetContactFolders: name = {0}, EntryId = {1}, StoreId = {2}",
                folder.Name, folder.EntryId, folder.StoreId);
          }
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }
        finally
        {
          UnlockReaderWriterLock(false);
        }
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
    }


    /// <summary>
    /// Traverses given set of folders, finds contact folders and adds them
    /// to the list of contact folders.
    /// </summary>
    /// <param name="folders">Set of folders.</param>
    private void GetContactFolders(Outlook.Folders folders)
    {
      try
      {
        if(s_logger.IsDebugEnabled) s_logger.Debug("GetContactFolders");
        MAPIFolder folder = null;
        if(s_logger.IsDebugEnabled) s_logger.DebugFormat("GetContactFolders: folder count = {0}",folders.Count);
        try
        {
          // GetFirst and GetNext walk the collection one item at a time, and null marks its end. A
          // cleared OperationsEnabled also ends the walk, which can leave the cache only partly
          // filled.
          folder = folders.GetFirst();
          while(null != folder && this.OperationsEnabled)
          {
            try
            {
              // A disabled folder is skipped together with its whole subtree.
              if(!m_disabledFoldersIds.Contains(folder.EntryID))
              {
                Folder f = null;
                if(folder.DefaultItemType == Outlook.OlItemType.olContactItem)
                {
                  if(s_logger.IsDebugEnabled) s_logger.DebugFormat("Contact folder added to list, name = {0}",folder.Name);
                  f = new Folder(folder);
                  string key = Folder.CreateKey(f.EntryId,f.StoreId);
                  // The indexer is used, so a repeated key replaces the earlier Folder instead of
                  // throwing as Add would.
                  m_folders[key] = f;
                }
                // The walk recurses into every folder that is not disabled, whatever its item
                // type, so contact folders below mail or other folders are found too.
                GetContactFolders(folder.Folders);
              }
            }
            catch(Exception exc)
            {
              if(s_logger.IsErrorEnabled) s_logger.Error(exc);
            }
            // Each folder is released once it and its subtree are done; GetNext works on the
            // collection, which is released only after the loop.
            if(Marshal.IsComObject(folder)) Marshal.ReleaseComObject(folder);
            folder = folders.GetNext();
          }
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }

        if(Marshal.IsComObject(folders)) Marshal.ReleaseComObject(folders);
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
    }

    /// <summary>
    /// Updates contact folders.
    /// </summary>
    private void UpdateContactFolders()
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("UpdateContactFolders");
      try
      {
        // Returns before taking the lock when a lookup or stop request has cleared the flag.
        if(!Instance.OperationsEnabled)
          return;

        LockReaderWriterLock(true);
        try
        {
          // Takes a snapshot of all cached keys; the traversal removes each key it finds again, so
          // the keys left afterwards name folders that are gone. For example, with A and B cached
          // and a tree holding A and a new folder C, C is added, A is removed from the list, and B
          // is left over, then finalized and removed.
          List<string> entryIds = new List<string>();

          foreach(Folder folder in m_folders.Values)
            entryIds.Add(folder.Key);

          // The recursive overload takes the writer lock again for each contact folder, which this
          // thread may do because it already holds that lock.
          UpdateContactFolders(m_namespace.Folders,entryIds);

          // Removal only happens when the walk was not cut short; after an early stop, the
          // leftover keys would include folders the walk never reached.
          if(OperationsEnabled)
          {
            foreach(string k in entryIds)
            {
              //This removes folders, that do not exist any more.
              m_folders[k].Finalize();
              m_folders.Remove(k);
            }
          }
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }
        finally
        {
          UnlockReaderWriterLock(true);
        }
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
    }		

    /// <summary>
    /// Updates contact folders.
    /// </summary>
    /// <param name="folders">Set of folders.</param>
    /// <param name="entryIds">Set of EntryIds</param>
    private void UpdateContactFolders(Outlook.Folders folders, List<string> entryIds)
    {
      try
      {
        if(s_logger.IsDebugEnabled) s_logger.Debug("UpdateContactFolders");
        MAPIFolder folder = null;
        if(s_logger.IsDebugEnabled) s_logger.DebugFormat("UpdateContactFolders: folder count = {0}",folders.Count);
        try
        {
          folder = folders.GetFirst();
          while(null != folder && this.OperationsEnabled)
          {
            try
            {
              // An excluded folder is skipped with its whole subtree, as in GetContactFolders.
              bool disabled = m_disabledFoldersIds.Contains(folder.EntryID);
              if(!disabled && folder.DefaultItemType == Outlook.OlItemType.olContactItem)
              {
                if(s_logger.IsDebugEnabled) s_logger.DebugFormat("Update for contact folder: name = {0}",folder.Name);
                // Built from the live folder's ids with the same CreateKey that the cache uses, so
                // it matches the existing entry for the same folder.
                string key = Folder.CreateKey(folder.EntryID,folder.StoreID);
                LockReaderWriterLock(true);
                try
                {
                  if(m_folders.ContainsKey(key))
                  {
                    if(s_logger.IsDebugEnabled) s_logger.DebugFormat("Folder already added to folder collection: name = {0}",folder.Name);
                    Folder cachedFolder = m_folders[key];
                    // Removes the cached folder's Key from the pending list, which marks that
                    // folder as still present.
                    entryIds.Remove(cachedFolder.Key);
                  }
                  else
                  {
                    if(s_logger.IsDebugEnabled) s_logger.DebugFormat("New folder was found and will be added to folder collection. Folder name is '{0}'",folder.Name);
                    // A new folder is added at once; its monitoring starts when
                    // FolderThreadHandler calls StartMonitoring after the pass.
                    m_folders[key] = new Folder(folder);
                  }
                }
                catch(Exception exc)
                {
                  if(s_logger.IsErrorEnabled) s_logger.Error(exc);
                }
                finally
                {
                  UnlockReaderWriterLock(true);
                }
              }
              // Subfolders are visited for every folder that is not excluded, including non-contact
              // ones and ones that are already cached.
              if(!disabled)
                UpdateContactFolders(folder.Folders,entryIds);
            }
            catch(Exception exc)
            {
              if(s_logger.IsErrorEnabled) s_logger.Error(exc);
            }
            if(Marshal.IsComObject(folder)) Marshal.ReleaseComObject(folder);
            folder = folders.GetNext();
          }
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }

        if(Marshal.IsComObject(folders)) Marshal.ReleaseComObject(folders);
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
    }

    #endregion

    /// <summary>
    /// Searches for contact with given number (number can be incomplete).
    /// </summary>
    /// <param name="number">Number to search for.</param>
    /// <param name="contact">Contact, which has number LIKE parameters 'number'.</param>
    /// <param name="f">Folder the contact belongs to.</param>
    /// <returns><c>True</c> if contact is found; otherwise <c>false</c></returns>
    public bool FindOutlookContactByNumber(String number, out Contact contact, out Folder f)
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("FindOutlookContactByNumber");
      bool found = false;
      contact = null;
      f = null;
      try
      {
        // A null or empty number returns false without touching the flag or the lock.
        if(String.IsNullOrEmpty(number))
          return false;
        // Clearing the flag makes background reloads and traversals stop at their next check, so
        // the lookup gets the lock quickly. It is set back to true below, also when the lock
        // times out.
        m_operationsEnabled = false;
        LockReaderWriterLock(false);
        try
        {
          if(s_logger.IsDebugEnabled) s_logger.DebugFormat("Read Lock got: {0}", DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));
          // Folders are searched in dictionary order, and the first folder that reports a match
          // wins; contact and f keep that match.
          foreach(Folder folder in m_folders.Values)
          {
            if(folder.ContactsReloadNeeded)
            {
              try
              {
                // A folder whose search throws is logged, and the search goes on with the next
                // folder.
                found = folder.FindContactByNumber(number,out contact);
                if(s_logger.IsDebugEnabled) s_logger.DebugFormat("FindContactByNumber: found = {0}",found);
                if(found)
                {
                  f = folder;
                  break;
                }
              }
              catch(Exception exc)
              {
                if(s_logger.IsErrorEnabled) s_logger.Error(exc);
              }
            }
          }
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }
        finally
        {
          UnlockReaderWriterLock(false);
        }
        if(s_logger.IsDebugEnabled) s_logger.DebugFormat("Read Lock released: {0}", DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));

        m_operationsEnabled = true;
      }
      catch(Exception exc)
      {
        m_operationsEnabled = true;
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
      return found;
    }

    /// <summary>
    /// Searches for contacts which have phone number starting with
    /// the number passed as input.
    /// </summary>
    /// <param name="number">Number to search for</param>
    /// <param name="data">Dictionary of contacts found, 
    /// values are the respective folders</param>
    /// <returns>Result of operation, <c>true</c> if contacts are found; otherwise <c>false</c>.</returns>
    public bool FindContactsByNumber(String number, 
      out Dictionary<Contact,Folder> data)
    {
      if(s_logger.IsDebugEnabled) s_logger.Debug("FindContactsByNumber");
      // data is created before any early return, so callers always get a dictionary, which is
      // empty when nothing matched.
      data = new Dictionary<Contact,Folder>();
      try
      {
        if(String.IsNullOrEmpty(number))
          return false;
        m_operationsEnabled = false;
        LockReaderWriterLock(false);
        try
        {
          Contact contact;
          foreach(Folder folder in m_folders.Values)
          {
            // The break after the first hit means data holds at most one contact, taken from the
            // first matching folder in dictionary order.
            if(folder.Find(number,out contact))
            {
              data[contact] = folder;
              break;
            }
          }
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }
        finally
        {
          UnlockReaderWriterLock(false);
        }
        m_operationsEnabled = true;

        return (0 < data.Count);
      }
      catch(Exception exc)
      {
        // The flag is also restored on this path, which is reached when the reader lock times out,
        // so background work can resume.
        m_operationsEnabled = true;
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
      return false;
    }

    /// <summary>
    /// Traverses all Outlook folders and prepares list of contact folders.
    /// </summary>
    private void GetContactFolders(NameSpace nameSpace)
    {
      try
      {
        if(s_logger.IsDebugEnabled) s_logger.Debug("GetContactFolders");
        // This overload and the MAPIFolder overload collect contact folders into m_list rather
        // than m_folders. They take no lock and check neither the disabled ids nor
        // OperationsEnabled.
        Folders folders = nameSpace.Folders;
        MAPIFolder folder = null;
        try
        {
          folder = folders.GetFirst();
          while(null != folder)
          {
            bool releaseFolder = true;
            try
            {
              if(folder.DefaultItemType == Outlook.OlItemType.olContactItem)
              {
                if(s_logger.IsDebugEnabled) s_logger.DebugFormat("Contact folder added to list, name = {0}",folder.Name);
                // The folder is kept in m_list, so it is not released; every other folder is
                // released after its subtree has been walked.
                m_list.Add(folder);
                releaseFolder = false;
              }

              // Resolves to the MAPIFolder overload, which walks the subfolders the same way.
              GetContactFolders(folder);
            }
            catch(Exception exc)
            {
              if(s_logger.IsErrorEnabled) s_logger.Error(exc);
            }

            if(releaseFolder)
              Marshal.ReleaseComObject(folder);

            folder = folders.GetNext();
          }
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }

        Marshal.ReleaseComObject(folders);
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
    }


    /// <summary>
    /// Traverses all Outlook folders and prepares list of contact folders.
    /// </summary>
    private void GetContactFolders(Outlook.MAPIFolder _folder)
    {
      try
      {
        if(s_logger.IsDebugEnabled) s_logger.Debug("GetContactFolders");
        // The same walk one level down; the recursion ends at folders that have no subfolders.
        Folders folders = _folder.Folders;
        MAPIFolder folder = null;
        try
        {
          folder = folders.GetFirst();
          while(null != folder)
          {
            bool releaseFolder = true;
            try
            {
              if(folder.DefaultItemType == Outlook.OlItemType.olContactItem)
              {
                if(s_logger.IsDebugEnabled) s_logger.DebugFormat("Contact folder added to list, name = {0}",folder.Name);
                m_list.Add(folder);
                releaseFolder = false;
              }

              GetContactFolders(folder);
            }
            catch(Exception exc)
            {
              if(s_logger.IsErrorEnabled) s_logger.Error(exc);
            }

            if(releaseFolder)
              Marshal.ReleaseComObject(folder);

            folder = folders.GetNext();
          }
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error(exc);
        }

        Marshal.ReleaseComObject(folders);
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
    }

    /// <summary>
    /// Creates a journal entry for the given call.
    /// </summary>
    /// <param name="callInfo">Call to create the journal entry for.</param>
    /// <param name="missed">A value indicating whether the call was missed</param>
    public void SaveCallJournalEntry(CallInfo callInfo, bool missed)
    {
      if(s_logger.IsDebugEnabled) s_logger.Debug("NewJournalEntry");
      try
      {
        // Prevents a second journal entry for the same call. The flag is set only after Save
        // succeeds, so a failed save can be retried by a later call.
        if(callInfo.JournalEntryCreated)
        {
          if(s_logger.IsDebugEnabled)
            s_logger.DebugFormat("SaveCallJournalEntry: Journal entry for the call with id 0x{0:x} was already created.", callInfo.Call.Id);
          return;
        }

        // Need to perform manual release of COM objects to ensure Outlook works on PCs where .Net Framework has Service Pack 2
        Outlook.ApplicationClass app = null;
        Outlook.NameSpace nameSpace = null;
        Outlook.MAPIFolder journal = null;
        Outlook.JournalItem newJournalItem = null;
        string body = String.Empty;
        string sub = String.Empty;
        try
        {
          // Uses a new Application object rather than m_application, and releases it and every
          // object obtained from it further down.
          app = new Outlook.ApplicationClass();
          nameSpace = app.GetNamespace("MAPI");
          journal = nameSpace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderJournal);
          newJournalItem = (Outlook.JournalItem)app.CreateItem(Outlook.OlItemType.olJournalItem);

          // The subject depends only on missed. The body uses the contact's full name when there
          // is one and the caller id otherwise; a missed call with no contact gives MSG_0007, a
          // space, the caller id and a period.
          if(missed)
          {
            sub = Resource.MSG_0002;   //Missed Call
            if(callInfo.Contact == null || String.IsNullOrEmpty(callInfo.Contact.FullName))
            {
              body = Resource.MSG_0007 + " " + callInfo.Call.CallerId + ".";   //Missed call from number
            }
            else
            {
              body = Resource.MSG_0004 + " " + callInfo.Contact.FullName + ".";   //Missed call from contact        
            }
          }
          else
          {
            sub = Resource.MSG_0003;   //Incoming Call
            if(callInfo.Contact == null || String.IsNullOrEmpty(callInfo.Contact.FullName))
            {
              body = Resource.MSG_0008 + " " + callInfo.Call.CallerId + ".";   //Incoming call from number
            }
            else
            {
              body = Resource.MSG_0005 + " " + callInfo.Contact.FullName + ".";   //Incoming call from contact        
            }
          }

          newJournalItem.Subject = sub;
          newJournalItem.Type = "phone call";
          newJournalItem.Body = body;
          newJournalItem.Save();
          callInfo.JournalEntryCreated = true;
        }
        catch(Exception exc)
        {
          if(s_logger.IsErrorEnabled) s_logger.Error("Error save journal entry.", exc);
        }

        // The objects are released in reverse order of creation, each checked for null because the
        // try may have failed before it was assigned. The logged counts are the reference counts
        // that ReleaseComObject returns.
        int releaseCount = 0;
        if(null != newJournalItem && System.Runtime.InteropServices.Marshal.IsComObject(newJournalItem))
        {
          releaseCount = Marshal.ReleaseComObject(newJournalItem);
          if(s_logger.IsDebugEnabled) s_logger.DebugFormat("i releasecomobject: count = {0}", releaseCount);
        }
        if(null != journal && Marshal.IsComObject(journal))
        {
          releaseCount = Marshal.ReleaseComObject(journal);
          if(s_logger.IsDebugEnabled) s_logger.DebugFormat("f releasecomobject: count = {0}", releaseCount);
        }
        if(null != nameSpace && Marshal.IsComObject(nameSpace))
        {
          releaseCount = Marshal.ReleaseComObject(nameSpace);
          if(s_logger.IsDebugEnabled) s_logger.DebugFormat("n releasecomobject: count = {0}", releaseCount);
        }
        if(null != app && Marshal.IsComObject(app))
        {
          releaseCount = Marshal.ReleaseComObject(app);
          if(s_logger.IsDebugEnabled) s_logger.DebugFormat("a releasecomobject: count = {0}", releaseCount);
        }
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error("Error in NewJournalEntry method", exc);
      }
    }

    /// <summary>
    /// Shows Outlook contact card for the selkected contact.
    /// </summary>
    /// <param name="contact">Contact to show card for.</param>
    /// <param name="folder">Folder containing contact.</param>
    /// <param name="display">A value indicating whether to display contact card or not</param>
    /// <returns>Enumeration value indicating result of method.</returns>
    public DisplayChartState DisplayOutlookContactChart(Contact contact, Folder folder, bool display)
    {
      if(s_logger.IsDebugEnabled) s_logger.Debug("GetOutlookContactChart");
      // Starts as Successful; the invalid branch and COM failures replace it.
      DisplayChartState result = DisplayChartState.Successful;
      try
      {
        // GetItemFromID needs both the entry id and the store id. An item that is not a
        // ContactItem becomes null, IsContactFolderValid then returns false, and the result is
        // ContactNotFound.
        ContactItem contactItem = m_namespace.GetItemFromID(contact.EntryId, contact.StoreId) as ContactItem;
        bool valid = IsContactFolderValid(contactItem, folder);
        if(s_logger.IsDebugEnabled) s_logger.DebugFormat("DisplayOutlookContactChart: valid = {0}",valid);
        if(valid)
        {
          // With display false the method only checks that the contact still lives in the given
          // folder.
          if(display)
            contactItem.Display(false);
          result = DisplayChartState.Successful;
        }
        else
        {
          result = DisplayChartState.ContactNotFound;
        }
      }
      catch(COMException comExc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(comExc);
        MAPIErrorCode error = new MAPIErrorCode(comExc);
        if(s_logger.IsErrorEnabled) s_logger.ErrorFormat("MAPI Error: Error when searching for contact. Error is {0}.",error.ToString());
        if(s_logger.IsErrorEnabled) s_logger.ErrorFormat("Coresponding COM exception is {0}",comExc);
        // Only a missing or deleted item removes the contact from the folder's cache; any other
        // COM error leaves the cache as it is and reports UnknownError.
        if(error.ObjectNotFound || error.ObjectWasDeleted)
        {
          if(s_logger.IsDebugEnabled) s_logger.DebugFormat("DisplayOutlookContactChart: mapiError.ObjectNotFound = {0}, mapiError.ObjectWasDeleted = {1}",
            error.ObjectNotFound,error.ObjectWasDeleted);
          folder.RemoveContact(contact);
          result = DisplayChartState.ContactNotFound;
        }
        else
        {
          if(s_logger.IsDebugEnabled) s_logger.DebugFormat("DisplayOutlookContactChart: an unknown error when trying display contact chart.");
          result = DisplayChartState.UnknownError;
        }
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
      return result;
    }

    /// <summary>
    /// Checks whether contact is valid, i.e. contact parent folder is assosiated with
    /// folder given as input
    /// </summary>
    /// <param name="contact"></param>
    /// <param name="folder"></param>
    /// <returns></returns>
    public bool IsContactValid(Contact contact, Folder folder)
    {
      if(s_logger.IsDebugEnabled) s_logger.DebugFormat("IsContactValid");
      bool result = false;
      try
      {
        // Performs the same check as DisplayOutlookContactChart without showing the card or
        // removing contacts on COM errors; any exception gives false.
        ContactItem contactItem = m_namespace.GetItemFromID(contact.EntryId, contact.StoreId) as ContactItem;
        result = IsContactFolderValid(contactItem, folder);
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
      return result;
    }

    /// <summary>
    /// Checks if given contact belongs to the given folder.
    /// </summary>
    /// <param name="item">Contact to check</param>
    /// <param name="folder">Folder that is parent folder of given contact</param>
    /// <returns>True - if contact parent folder and the folder given as input paramter
    /// are pointing to the same Outlook folder; otherwise - false</returns>
    private bool IsContactFolderValid(ContactItem item, Folder folder)
    {
      // The result starts as false and stays false when the check itself throws, including when
      // the item is not a ContactItem.
      bool result = false;
      try
      {
        if(s_logger.IsDebugEnabled) s_logger.DebugFormat("IsContactFolderValid: item.FullName = {0}", item.FullName);
        // The item's Parent is cast to MAPIFolder and compared by FolderPath with ordinal,
        // case-sensitive string equality. A contact moved to another folder has a different path
        // and fails the check.
        MAPIFolder parentFolder = item.Parent as MAPIFolder;
        string parentFolderPath = parentFolder.FolderPath;
        result = folder.FolderPath == parentFolderPath;
        // The parent folder COM object is released once its path has been read.
        Marshal.ReleaseComObject(parentFolder);
        if(s_logger.IsDebugEnabled) s_logger.DebugFormat("IsContactFolderValid: item.Parent.FolderPath = {0}, folder.FolderPath = {1}", folder.FolderPath, parentFolderPath);
      }
      catch(COMException comExc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(comExc);
        MAPIErrorCode error = new MAPIErrorCode(comExc);
        if(s_logger.IsErrorEnabled) s_logger.ErrorFormat("MAPI Error: Error when comparing folderPath. Error is {0}.", error.ToString());
        if(s_logger.IsErrorEnabled) s_logger.ErrorFormat("Coresponding COM exception is {0}", comExc);
      }
      catch(Exception exc)
      {
        if(s_logger.IsErrorEnabled) s_logger.Error(exc);
      }
      return result;
    }

    /// <summary>
    /// Gets singleton instance.
    /// </summary>
    public static ContactMonitor Instance
    {
      get
      {
        // Created on the first access without any locking; later reads return the same object.
        if(s_monitor == null)
          s_monitor = new ContactMonitor();
        return s_monitor;
      }
    }

    /// <summary>
    /// Gets Outlook application object.
    /// </summary>
    public Application Application
    {
      get { return m_application; }
    }

    /// <summary>
    /// Gets a value indicating whether Outlook operations are enabled.
    /// </summary>
    public bool OperationsEnabled
    {
      // Read without the lock; the field is volatile, so a clear made by another thread is seen at
      // the next check.
      get { return m_operationsEnabled; }
    }

    /// <summary>
    /// Gets a value inidicating whether monitoring should be stopped.
    /// </summary>
    public bool Stop
    {
      // Becomes true once StopContactsMonitoring has run; nothing in this class sets it back.
      get { return m_stop; }
    }
  }
}
