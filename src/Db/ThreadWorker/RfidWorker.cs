using Inventory.Converters;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Inventory.Db.ThreadWorker
{
    /// <summary>
    /// За взаимодействие с Ридером отвечает этот класс
    /// Задача этого класса сделать функцию, которая запускается в отдельном потоке.
    /// </summary>
    public class RfidWorker
    {
        /// <summary>
        /// Both the poll thread and the write threads read and change the state fields below
        /// without a lock.
        /// </summary>
        public int countSns;
        /// <summary>
        /// Булевая переменная покажет, работает ли поток.
        /// Можно останавивать его, задав false;
        /// </summary>
        bool isStarted, isError;
        public TagStore TagStore;
        bool wasStopped;

        //Обработчик событий на успешную запись ДМ и ЭРК
        public delegate void WriteDmEventHandler(string sn);
        public delegate void SetEasEventHandler(string sn);
        public event WriteDmEventHandler DmWrited;
        public event SetEasEventHandler EasSetted;

        /// <summary>
        /// Асинхронная муфта, содержащая комманды на запись ДМ
        /// </summary>
        AsyncData.AsyncPipe<KeyValuePair<string, Dm>> DmWriteCommands = new AsyncData.AsyncPipe<KeyValuePair<string, Dm>>();
        /// <summary>
        /// Tags waiting to have EAS switched on, consumed by the EAS thread.
        /// </summary>
        AsyncData.AsyncPipe<string> EasSetCommands = new AsyncData.AsyncPipe<string>();

        bool isFirstLaunch = true;

        /// <summary>
        /// Потоки
        /// </summary>

        public Thread rfidThread;
        Thread dmThread, easThread;

        /// <summary>
        /// Определяет, открыт ли ридер на данный момент
        /// </summary>
        public bool IsReaderOpened => !isError;

        /// <summary>
        /// Создаем объект класса, присваиваем указатели на поток и задаем адрес потока
        /// </summary>
        public RfidWorker()
        {

            // Start creates these threads again before running them, so the instances made here
            // are never started.
            rfidThread = new Thread(RfidWorks);
            rfidThread.IsBackground = true;
            TagStore = new TagStore();
            if (App.Config.WriteDm)
            {
                dmThread = new Thread(DmThreadWorks);
                dmThread.IsBackground = true;
                DmWriteCommands = new AsyncData.AsyncPipe<KeyValuePair<string, Dm>>();
            }
            if (App.Config.CheckEas)
            {
                easThread = new Thread(EasThreadWorks);
                easThread.IsBackground = true;
                EasSetCommands = new AsyncData.AsyncPipe<string>();
            }
        }


        /// <summary>
        /// Запуск и остановка рабочего потока
        /// </summary>
        public RfidWorker Start()
        {
            // In these modes the reader is reopened on the first start and after every Stop,
            // because Stop closes it.
            if (App.Config.OneOpenMode || App.Config.IsAndeaReader)
            {
                // When neither flag is set, the OpenReader call in this condition is itself an
                // open attempt, and the reader may be opened twice.
                if (isFirstLaunch || wasStopped || !App.Reader.OpenReader())
                {
                    App.Reader.OpenReader();
                }
                wasStopped = false;
                isFirstLaunch = false;
            }
            if (!isStarted)
            {
                isStarted = true;
                // A Thread cannot be started twice, so each start needs a fresh instance.
                rfidThread = new Thread(RfidWorks);
                rfidThread.IsBackground = true;
                rfidThread.Start();
                if (App.Config.WriteDm)
                {
                    dmThread = new Thread(DmThreadWorks);
                    dmThread.IsBackground = true;
                    dmThread.Start();
                }
                if (App.Config.CheckEas)
                {
                    easThread = new Thread(EasThreadWorks);
                    easThread.IsBackground = true;
                    easThread.Start();
                }
            }
            return this;
        }

        /// <summary>
        /// The sended sets stop a tag from being queued more than once per session. Stop clears
        /// them. These sets are keyed maps shared by the poll, DM, EAS and UI threads.
        /// </summary>
        ConcurrentDictionary<string, bool> sendedEas = new ConcurrentDictionary<string, bool>();
        ConcurrentDictionary<string, bool> sendedDm = new ConcurrentDictionary<string, bool>();
        ConcurrentDictionary<string, bool> readedEasTags = new ConcurrentDictionary<string, bool>();

        ConcurrentDictionary<string, bool> successedEasSettedTags = new ConcurrentDictionary<string, bool>();
        ConcurrentDictionary<string, bool> successedDmWritedTags = new ConcurrentDictionary<string, bool>();
        ConcurrentDictionary<string, DateTime> tagsWithReadDate = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// Clears the per-session results so the next pass rewrites, re-arms and re-reads every tag
        /// again.
        /// </summary>
        public void StopInventory()
        {
            successedEasSettedTags.Clear();
            successedDmWritedTags.Clear();
            readedEasTags.Clear();
        }

        public RfidWorker Stop()
        {
            // The poll loop ends by itself once this flag is false; the write threads are aborted
            // below.
            isStarted = false;
            try
            {
                sendedDm.Clear();
                sendedEas.Clear();
                dmThread?.Abort();
                easThread?.Abort();
            }
            catch
            {
                // ignored
            }
            if (App.Config.OneOpenMode || App.Config.IsAndeaReader)
            {
                wasStopped = true;
                App.Reader.CloseReader();
            }
            return this;
        }

        /// <summary>
        /// Вызывается обращения к ридеру
        /// </summary>
        void GetSns()
        {
            // A reader failure marks the worker as in error, so IsReaderOpened reports it.
            try
            {
                var tags = App.Reader.GetTags();
                foreach (var tag in tags)
                {
                    var tagInfo = ParseTagData(tag);
                    if (tagInfo == null) continue;
                    TagStore.OnAdd(tagInfo);
                }
            }
            catch (Exception) { isError = true; }
        }

        /// <summary>
        /// Вызывается в потоке. Формат строки определяется в AndeaReader в методе GetTags()
        /// </summary>
        private void RfidWorks()
        {
            // The longer pause leaves reader time for the EAS writes, which share the same reader
            // lock.
            var readTimeout = App.Config.CheckEas ? 500 : 200;
            // A thread that a quick Stop and Start has replaced ends here too.
            while (isStarted && rfidThread == Thread.CurrentThread)
            {
                try
                {
                    GetSns();
                    Thread.Sleep(readTimeout);
                }
                catch
                {
                    isError = true;
                }
            }
        }

        private TagInfo ParseTagData(string tag)
        {
            bool? eas = false;
            // This timestamp is what the EAS thread uses to decide whether the tag is still in the
            // field.
            tagsWithReadDate[tag] = DateTime.Now;
            //Если считываем ЭРК, то пробуем считать Eas
            if (App.Config.ReadEas && !readedEasTags.ContainsKey(tag))
            {
                bool? readEas = false;
                eas = null;
                // Up to three attempts are made. If all fail, eas stays null, which the UI shows
                // as unknown. The tag is still marked as read, so it is not tried again.
                for (int i = 0; i < 3; i++)
                {
                    readEas = App.Reader.GetEas(tag);
                    if (readEas != null) break;
                }
                if (readEas != null) eas = readEas;
                readedEasTags[tag] = true;
            }
            //Если обрабатываем ЭРК, то включаем Eas
            if (App.Config.CheckEas && !sendedEas.ContainsKey(tag))
            {
                EasSetCommands.Push(tag);
                sendedEas[tag] = true;
            }
            //Если не используется ДМ
            if (App.Config.DmMode == DmMode.Sn)
                return new TagInfo { Sn = tag, IsDmUsed = false, Dm = "", Eas = eas };
            //Если считали поступления и поступление сохранено ранее, то возвращаем то же, что и было считано.
            if (App.SnDms.ContainsKey(tag))
            {
                // The stored record is reused only when no rewrite is pending; otherwise the tag
                // is read again.
                if (!App.Config.WriteDm || successedDmWritedTags.ContainsKey(tag))
                    return new TagInfo 
                    { 
                        Sn = tag, 
                        IsDmUsed = true, 
                        Dm = App.SnDms[tag], 
                        Eas = eas, 
                        DmWasChanged = true 
                    };
            }
            //Если не выдал ошибку, то парсим ДМ
            var dm = DmWork.DMParse(App.Reader.ReadDmMemory(tag, 
                (App.Config.DmMode == DmMode.ShortDm)? (Byte)3 : (Byte)9));
            // Unparsed tags are listed with an empty Dm when CheckDm is on, and dropped otherwise.
            if (dm == null)
            {
                if (App.Config.CheckDm)
                    return new TagInfo { Sn = tag, IsDmUsed = true, Dm = "", Eas = eas };
                return null;
            }
            // A tag whose identifier already belongs to a different serial number is skipped, so
            // one identifier is never counted twice.
            if (App.SnDms.Values.Contains(dm.Id) && !App.SnDms.ContainsKey(tag)) return null;
            bool successWrite = true;
            //Если нужно перезаписывать ДМ на новый
            if (App.Config.WriteDm && !sendedDm.ContainsKey(tag))
            {
                var newDm = DmWork.SetValuesToWrite(dm);
                successWrite = (newDm != null);
                // A tag whose record already equals the target counts as written, with no write
                // queued.
                if (newDm != null && !dm.Equals(newDm))
                {
                    DmWriteCommands.Push(new KeyValuePair<string, Dm>(tag, newDm));
                    sendedDm[tag] = true;
                }
                else
                {
                    successedDmWritedTags[tag] = true;
                }
            }
            //Если записан документ в статусе, нужном для инвентаризации, то записываем считанное в список считанных
            if (dm.TypeUsage == TypeUsage.Book ||
                dm.TypeUsage == TypeUsage.New ||
                dm.TypeUsage == TypeUsage.Loading)
                return new TagInfo
                {
                    Sn = tag,
                    IsDmUsed = true,
                    Dm = dm.Id,
                    Eas = eas,
                    DmWasChanged = successWrite
                };
            else return null;
        }

        /// <summary>
        /// Записывает новый ДМ в чип
        /// </summary>
        /// <param name="sn">s/n считанный</param>
        /// <param name="dm">ДМ для записи</param>
        private bool WriteDm(string sn, Dm dm)
        {
            return (App.Reader.WriteDmData(sn, dm));
            
        }

        private void DmThreadWorks()
        {
            foreach (var cmd in DmWriteCommands)
            {
                // Commands queued before a tag succeeded are skipped once it is marked written.
                if (!successedDmWritedTags.ContainsKey(cmd.Key))
                {
                    var ok = WriteDm(cmd.Key, cmd.Value);
                    if (ok)
                    {
                        OnDmWrited(cmd.Key);
                        successedDmWritedTags[cmd.Key] = true;
                    }
                    else
                    {
                        // A failed write is requeued with no limit, so an unreachable tag is
                        // retried 200 ms apart for as long as the thread runs.
                        Thread.Sleep(200);
                        DmWriteCommands.Push(cmd);
                    }
                }
            }
        }

        private void OnDmWrited(string sn)
        {
            DmWrited?.Invoke(sn);
        }

        private void OnEasSetted(string sn)
        {
            EasSetted?.Invoke(sn);
        }

        private void EasThreadWorks()
        {
            foreach (var tag in EasSetCommands)
            {
                if (!successedEasSettedTags.ContainsKey(tag))
                {
                    // A tag not seen for more than 10 seconds is requeued rather than written, and
                    // waits until it is read again.
                    if ((DateTime.Now - tagsWithReadDate[tag]).TotalSeconds > 10)
                    {
                        Thread.Sleep(200);
                        EasSetCommands.Push(tag);
                    }
                    else if (App.Reader.SetEas(tag))
                    {
                        OnEasSetted(tag);
                        successedEasSettedTags[tag] = true;
                    }
                    else
                    {
                        Thread.Sleep(200);
                        EasSetCommands.Push(tag);
                    }
                }
            }
        }
    }
}
