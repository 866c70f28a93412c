using System;
using System.Globalization;
using System.Xml;

namespace DMOZ_Content_Importer
{
    class Program
    {
        /// <summary>
        /// Streams the content file once, buffering topic links and external pages in
        /// ContentHelper. The file path comes from DmozContentFilePath.
        /// </summary>
        static void Main(string[] args)
        {
            XmlTextReader reader = new XmlTextReader(System.Configuration.ConfigurationManager.AppSettings["DmozContentFilePath"]);
            // Whitespace between tags would otherwise surface as nodes and break the fixed Read()
            // steps below, which assume each Read lands on the next element, text or end tag.
            reader.WhitespaceHandling = WhitespaceHandling.None;
            ContentHelper helper = new ContentHelper();
            Topic topic = new Topic();
            ExternalPage ep = new ExternalPage();
            // Holds the catid of the most recent Topic. Each ExternalPage takes this value, so
            // pages must follow their Topic in the file. Before any Topic it is 0.
            int catid = 0;


            while (reader.Read())
            {

                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Topic": //Start of a topic xml
                            // If r:id is missing, MoveToAttribute leaves the reader on the
                            // element, whose Value is empty, so the Topic is skipped. Its children
                            // are then read by the outer loop and ignored.
                            reader.MoveToAttribute("r:id");
                            if (reader.Value == "")
                                continue;

                            string topicId = reader.Value;
                            // The steps below assume exactly this order: <catid>, its text,
                            // </catid>, then the links or </Topic>.
                            reader.Read(); //move to <catid> node
                            if (String.Compare(reader.Name, "catid", true, CultureInfo.InvariantCulture) != 0)
                                throw new XmlException(string.Format(CultureInfo.InvariantCulture, "there should be a <catid> element, I found a <{0}> !", reader.Name));
                            reader.Read();//move to the value node
                            // Throws FormatException if the catid text is not an integer.
                            catid = Convert.ToInt32(reader.Value);
                            reader.Read();//move to the end tag of catid
                            reader.Read();//move to the <link> node
                            // Stops on the </Topic> end tag. A Topic with no links reaches it
                            // right after </catid> and adds nothing. Each link becomes its own
                            // Topic row sharing topicId and catid.
                            while (reader.Name != "Topic")//move until the end of the Topic xml
                            {
                                topic = new Topic();
                                topic.id = topicId;
                                topic.catid = catid;
                                reader.MoveToAttribute("r:resource");
                                topic.resource = reader.Value;
                                helper.AddTopic(topic);
                                // Two reads per link assume each link element has a separate end
                                // tag.
                                reader.Read();//move to end of </link> tag
                                reader.Read();//read next link tag. If it doesnt find a node, will exit the while
                            }

                            break;
                        case "ExternalPage":
                            ep = new ExternalPage();
                            // As with Topic, a page without an about attribute is skipped and its
                            // children fall to the outer loop.
                            reader.MoveToAttribute("about");
                            if (reader.Value == "")
                                continue;
                            ep.about = reader.Value;
                            ep.catId = catid;
                            // Each case below reads at most to the child's text. The check after
                            // the switch then steps onto its end tag, so the next Read reaches the
                            // next child. An empty child leaves its field null or 0.
                            while (reader.Read())
                            {
                                if (reader.Name == "ExternalPage" && reader.NodeType == XmlNodeType.EndElement) //end of the current ExternalPage xml, inform the helper
                                    break;
                                else //just proceed reading every ExternalPage children node until we find what the condition describes
                                {
                                    switch (reader.Name)
                                    {
                                        case "d:Title":
                                            reader.Read(); //read the text after <d:Title>
                                            if (reader.NodeType == XmlNodeType.Text)//it should be text
                                                ep.Title = reader.Value; //fill the external object
                                            break;
                                        case "d:Description":
                                            reader.Read(); //read the text after <d:Description>
                                            if (reader.NodeType == XmlNodeType.Text) //it should be text
                                                ep.Description = reader.Value;
                                            break;
                                        case "uksite":
                                            reader.Read();//read the text after <uksite>
                                            if (reader.NodeType == XmlNodeType.Text)//it should be text
                                                ep.uksite = Convert.ToInt32(reader.Value);
                                            break;
                                        case "topic":
                                            reader.Read(); //read the text after <topic>
                                            if (reader.NodeType == XmlNodeType.Text) //it should be text
                                                ep.topic = reader.Value;
                                            break;
                                        case "priority":
                                            reader.Read();//read the text after <priority>
                                            if (reader.NodeType == XmlNodeType.Text) //it should be text
                                                ep.priority = Convert.ToInt32(reader.Value);
                                            break;
                                        case "ages":
                                            reader.Read(); //read the text after <ages>
                                            if (reader.NodeType == XmlNodeType.Text) //it should be text
                                                ep.ages = reader.Value;
                                            break;
                                        case "mediadate":
                                            reader.Read(); //read the text after <mediadate>
                                            if (reader.NodeType == XmlNodeType.Text)//it should be text
                                                ep.mediadate = reader.Value;
                                            break;
                                        case "type":
                                            reader.Read(); //read the text after <type>
                                            if (reader.NodeType == XmlNodeType.Text)//it should be text
                                                ep.type = reader.Value;
                                            break;
                                        default:
                                            // Advances the same way as the named cases, so the
                                            // text of an unknown child is skipped too.
                                            reader.Read(); //read an unimportant <ExternalPage> node we should just ignore
                                            break;
                                    }
                                    if (reader.NodeType == XmlNodeType.Text)
                                        reader.Read(); //read end tag of the current <ExternalPage> node and wait for the next node
                                }
                            }
                            helper.AddExternalPage(ep); //send to helper the read info
                            break;

                        default:
                            break;
                    }
                }

            }

            reader.Close();
            // The reader is closed first. The final flush writes the rows left below the batch
            // size.
            helper.FlushData();

        }
    }
}
