/*
 * Carries one link of a topic, its id, catid and resource, which ContentHelper copies in that
 * order into TmpTopic.
 */
namespace DMOZ_Content_Importer
{
    public class Topic
    {
        private string id_;
        private int catid_;
        private string resource_;

        public string id
        {
            get { return id_; }
            set { id_ = value; }
        }

        public int catid
        {
            get { return catid_; }
            set { catid_ = value; }
        }

        public string resource
        {
            get { return resource_; }
            set { resource_ = value; }
        }
    }
}
