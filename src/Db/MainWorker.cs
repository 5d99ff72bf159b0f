/*
 * Records incoming tags in a tag store that is shared with a database worker, and queues worker
 * commands for tags that have an Id but still carry the placeholder name.
 */
namespace Inventory.Db
{
    public class MainWorker
    {
        public DBWorker DbWorker;
        public TagStore Tagstore;



        public MainWorker()
        {
            Tagstore = new TagStore();
            // The worker receives this same store instance.
            DbWorker = new DBWorker(Tagstore);
        }

        public void AddTag(TagInfo tag)
        {
      
            TagInfo ti = Tagstore.AddSn(tag.Sn);
            if (tag.IsDmUsed)
            {
                // When a DM is used, the entry returned here replaces the one from AddSn.
                ti = Tagstore.SetDM(tag.Sn, tag.Dm);
            }

            // Tags with an empty Id, or with any other name, are stored but not queued.
            if (!string.IsNullOrEmpty(ti.Id) && ti.Name == "Загрузка данных о книге...")
            {
                Tagstore.OnUpdated(ti);
                DbWorker.DbCommands.Push(new DbCommand() { Tag = ti });
            }
        }

        ~MainWorker()
        {
        }

        public void Start()
        {
            DbWorker.Start();
        }

        public void Stop()
        {
            DbWorker.Stop();
        }
    }

}
