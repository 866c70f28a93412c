/*
 * Carries one page entry read from the content file until ContentHelper writes it as a row of
 * TmpExternalPage. Every property reads and writes its backing field with no checks.
 */
namespace DMOZ_Content_Importer
{
    public class ExternalPage
    {
        private string about_;
        private string Title_;
        private string Description_;
        /// <summary>
        /// The int fields stay 0 when their element is never read, while the string fields stay
        /// null.
        /// </summary>
        private int priority_;
        private string topic_;
        private int catId_;
        private int uksite_;
        private string ages_;
        private string mediadate_;
        private string type_;

        public string about
        {
            get { return about_; }
            set { about_ = value; }
        }

        /// <summary>
        /// Title and Description are the only properties whose case differs from their DataTable
        /// columns, title and description.
        /// </summary>
        public string Title
        {
            get { return Title_; }
            set { Title_ = value; }
        }

        public string Description
        {
            get { return Description_; }
            set { Description_ = value; }
        }

        public int priority
        {
            get { return priority_; }
            set { priority_ = value; }
        }

        public string topic
        {
            get { return topic_; }
            set { topic_ = value; }
        }


        public int catId
        {
            get { return catId_; }
            set { catId_ = value; }
        }

        public int uksite
        {
            get { return uksite_; }
            set { uksite_ = value; }
        }

        public string ages
        {
            get { return ages_; }
            set { ages_ = value; }
        }

        public string mediadate
        {
            get { return mediadate_; }
            set { mediadate_ = value; }
        }

        public string type
        {
            get { return type_; }
            set { type_ = value; }
        }

    }
}
