/*
 * Carries progress details for a file operation: a source path, a Desc text, an action label in
 * DoThing, and total and remaining counts. NetSendData raises it through OnDoSomething before each
 * send. Source, Desc and DoThing can be changed after construction. The counts can only be set
 * through the five-argument constructor.
 */
namespace DatabaseBackup.TaskExecute.Base
{
    public class FilesArgs
    {
        private string source;
        private string desc;
        private string doThing;
        /// <summary>
        /// The counts stay zero unless the five-argument constructor is used, because they have
        /// getters only.
        /// </summary>
        private int totalNum;
        private int remainNum;

        public int TotalNum
        {
            get { return totalNum; }
        }

        public int RemainNum
        {
            get { return remainNum; }
        }

        #region constructor impelement

        public FilesArgs(string doThing)
        {
            this.doThing = doThing;
        }

        public string DoThing
        {
            get { return doThing; }
            set { doThing = value; }
        }
      
        public FilesArgs(string source, string desc,string doThing)
        {
            this.source = source;
            this.desc = desc;
            this.doThing = doThing;
        }

        /// <summary>
        /// NetSendData fills these from the queued SendData's TotalNum and RemainNum, so a listener
        /// can show how far the queue has progressed.
        /// </summary>
        public FilesArgs(string source, string desc, string doThing, int totalNum, int remainNum)
        {
            this.source = source;
            this.desc = desc;
            this.doThing = doThing;
            this.totalNum = totalNum;
            this.remainNum = remainNum;
        }

        #endregion

        public string Desc
        {
            get { return desc; }
            set { desc = value; }
        }
        

        public string Source
        {
            get { return source; }
            set { source = value; }
        }

    }

}
