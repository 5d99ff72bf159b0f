/*
 * Loads book names for tag serial numbers in the background. DBWorker owns a SIP connection, and
 * its thread takes DbCommand items from DbCommands, looks each tag up by Id and writes the result
 * into the shared TagStore, whose Updated event reports the change. TagStore maps serial numbers
 * to TagInfo, and its members lock the dictionary. StatusChanged reports the connection state from
 * the worker thread.
 */
using System.Collections.Generic;
using System.Threading;
using AsyncData;

namespace Inventory.Db
{
    /// <summary>
    /// A unit of work for the worker thread: GetInfo reads Tag and stores the loaded tag back into
    /// it.
    /// </summary>
    public class DbCommand // Command for db worker module; 
    {
        public TagInfo Tag;
        public UserBooksHandler handler;
    }
    public class DBWorker
    {
        public delegate void StatusChangedEventHandler(bool status);
        public delegate void CompleteEventHandler();
        public delegate void GetBookInfoEventHandler(TagInfo el);

        public event StatusChangedEventHandler StatusChanged;
        public event CompleteEventHandler Complete;
        public event GetBookInfoEventHandler GetBookInfo;

        readonly IDataBase db;
        public bool IsDbOpened
        {
            get { return db.IsConnected; }
        }

        public bool IsError = false;

        void OnStatusChanged(bool val)
        {
            if (StatusChanged != null) StatusChanged(val);
        }
        void OnComplete()
        {
            if (Complete != null) Complete();
        }

        void OnGetBookInfo(TagInfo el)
        {
            if (GetBookInfo != null) GetBookInfo(el);
        }
        readonly TagStore store;
        public AsyncPipe<DbCommand> DbCommands = new AsyncPipe<DbCommand>();

        Thread dbThread;

        /// <summary>
        /// Connects at construction from App.Config.DbSettings. If that fails, Reconnect tries
        /// again when the thread starts.
        /// </summary>
        public DBWorker(TagStore store)
        {
            db = new SIP(App.Config.DbSettings.Ip, App.Config.DbSettings.Port, App.Config.DbSettings.Login, App.Config.DbSettings.Password, App.Config.DbSettings.DbName, App.Config.DbSettings.IsUseLogin);
            db.Connect();
            this.store = store;
        }

        /// <summary>
        /// Holds the last reported state, so Reconnect raises StatusChanged only on a change.
        /// </summary>
        bool prevStatus;

        bool Reconnect()
        {
            // Connects only when closed or after an error; a failed or throwing Connect sets
            // IsError and disconnects. Example: with prevStatus false, a successful connect fires
            // StatusChanged(true) and sets prevStatus to true.
            if (!IsDbOpened || IsError)
            {
                try
                {
                    IsError = !db.Connect();
                    if (IsError)
                        InvalidateDB();
                }
                catch
                {
                    InvalidateDB();
                }
            }

            if (!IsError != prevStatus)
            {
                OnStatusChanged(!IsError);
                prevStatus = !IsError;
            }
            return !IsError;
        }

        void InvalidateDB()
        {
            try
            {
                IsError = true;
                db.Disconnect();
            }
            catch { }
        }

        public DBWorker Start()
        {
            dbThread = new Thread(DBWorks) { IsBackground = true, Name = "DB" };
            dbThread.Start();
            return this;
        }



        void GetInfo(DbCommand dbCommand)
        {
            const string wait = "Загрузка данных о книге...";
            // Skips a tag that is absent from the store or no longer carries the loading
            // placeholder that AddSn gives it. A tag is looked up only while it still waits for
            // data.
            if (!store.CheckName(wait, dbCommand.Tag.Sn)) return;

            var tagToLoad = dbCommand.Tag;

            // A null result, from a failed request or an empty name, gives the fixed unknown-book
            // name and an empty place.
            BookData info = db.GetDocInfo(dbCommand.Tag.Id);
            if (info == null)
            {

                tagToLoad.Name = "Неизвестная книга";
                tagToLoad.Place = "";

            }
            else
            {
                tagToLoad.Name = info.Name;
                tagToLoad.Place = info.Place;
            }

            // Replaces the store entry by serial number and raises Updated.
            dbCommand.Tag = store.SetInfo(tagToLoad);
        }


        void DBWorks()
        {
            // The status is reported here once more, even if Reconnect already raised it. Commands
            // are then handled in the order the pipe yields them.
            OnStatusChanged(Reconnect());
            foreach (var el in DbCommands)
            {
                GetInfo(el);
            }
        }


        public void Stop()
        {
            // Disconnects before aborting the thread. Abort failures are swallowed, and the store
            // and queue are emptied either way.
            InvalidateDB();
            try
            {
                dbThread.Abort();
            }
            catch
            {
            }
            finally
            {
                store.Clear();
                DbCommands.Clear();
            }
        }
    }

    public class TagStore
    {
        /// <summary>
        /// Keyed by tag serial number; Clone, Clear, AddSn, SetDM, SetInfo and CheckName lock it.
        /// </summary>
        readonly Dictionary<string, TagInfo> tags = new Dictionary<string, TagInfo>();

        public delegate void UpdateEventHandler(TagInfo el);

        public event UpdateEventHandler Updated;

        public delegate void AddEventHandler(TagInfo el);

        public event AddEventHandler Added;
        /// <summary>
        /// Handler exceptions are swallowed, so a failing subscriber cannot break the caller.
        /// </summary>
        public void OnUpdated(TagInfo el)
        {
            try
            {
                if (Updated != null) Updated(el);
            }
            catch { }
        }
        public void OnAdd(TagInfo el)
        {
            try
            {
                if (Added != null) Added(el);
            }
            catch { }
        }

        public List<TagInfo> Clone() // thread safe clone of Tags list
        {
            lock (tags)
            {
                List<TagInfo> result = new List<TagInfo>();
                foreach (var tag in tags.Values)
                {
                    result.Add(tag);
                }
                return result;
            }
        }

        public void Clear()
        {
            lock (tags)
            {
                tags.Clear();
            }
        }

        /// <summary>
        /// Returns the existing entry for a known serial number, so repeated reads add nothing. A
        /// new entry starts with the loading placeholder that GetInfo checks for.
        /// </summary>
        public TagInfo AddSn(string sn)
        {
            lock (tags)
            {
                if (tags.ContainsKey(sn))
                {
                    return tags[sn];
                }

                tags[sn] = new TagInfo
                {
                    Sn = sn,
                    Name = "Загрузка данных о книге..."
                };

                return tags[sn];
            }
        }

        public TagInfo SetDM(string sn, string dm)
        {
            lock (tags)
            {
                // Throws KeyNotFoundException if sn was never added.
                var t = tags[sn];
                t.Dm = dm;
                t.IsDmUsed = true;
                return t;
            }
        }

        public TagInfo SetInfo(TagInfo b)
        {
            lock (tags)
            {
                tags[b.Sn] = b;

                // Updated handlers run while the lock is held. The same thread may re-enter the
                // store, because Monitor locks are reentrant.
                OnUpdated(b);
                return b;
            }
        }

        public bool CheckName(string name, string sn)
        {
            bool result = false;
            lock (tags)
            {
                if (tags.ContainsKey(sn))
                    result = (tags[sn].Name == name);
            }
            return result;
        }
    }

}
