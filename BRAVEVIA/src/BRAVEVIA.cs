/*
 * Manages up to 20 XML texts for reading and up to 20 in-memory XML writers, each reached by a
 * small integer handle that indexes a table pointing into a tightly packed backing array. Opening
 * grows the backing array by one and stores the new index in the first free handle entry. Closing
 * moves the last element into the freed slot, repoints the handle that owned it, and shrinks the
 * array. XML_ReadNode parses the text anew on each call. XML_ReadFirstNode, XML_ReadNextNode and
 * XML_ReadAttribute share one cursor in oldxml, so XML_ReadFirstNode must run before the other
 * two.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Text;

namespace BRAVEVIA
{
    public class bravevia
    {
        XmlTextReader[] handles = new XmlTextReader[20];
        /// <summary>
        /// Texts of open documents, kept without gaps; the position of a text changes when another
        /// text is closed, so always reach it through xmltexthandles.
        /// </summary>
        string[] xmltext = new string[0];
        /// <summary>
        /// Handle (0 to 19) to index in xmltext; -1 marks a free handle, but only after the first
        /// XML_OpenFile call has filled the table.
        /// </summary>
        int[] xmltexthandles = new int[20];
        /// <summary>
        /// Writers and the builders in strbuild share an index, so both arrays must be moved
        /// together on close.
        /// </summary>
        XmlWriter[] xmlwriters = new XmlWriter[20];
        StringBuilder[] strbuild = new StringBuilder[0];
        /// <summary>
        /// Handle to index in strbuild and xmlwriters, -1 when free after the first
        /// XML_OpenStringWriter call.
        /// </summary>
        int[] xmlwriterhandles = new int[20];
        bool is_reader_init;
        XmlTextReader oldxml;
        bool is_writer_init;

        public void XML_Form(int x, int y, int width, int height, string xml_file, string xml_data)
        {
            Form frm = new Form();
            frm.Top = y;
            frm.Left = x;
            frm.Width = width;
            frm.Height = height;
            // Manual start position makes Windows honour the Top and Left set above.
            frm.StartPosition = FormStartPosition.Manual;

            TableLayoutPanel table = new TableLayoutPanel();
            table.Dock = DockStyle.Fill;
            table.Left = 0;
            table.Top = 0;
            table.ColumnCount = 2;
            table.RowCount = 2;
            table.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
        }

        //WRITER COMMANDS
        public void XML_StringWriter_StartElement(int handle, string name)
        {
            // A closed handle maps to -1, so this lookup throws IndexOutOfRangeException.
            xmlwriters[xmlwriterhandles[handle]].WriteStartElement(name);
        }

        public void XML_StringWriter_EndElement(int handle)
        {
            xmlwriters[xmlwriterhandles[handle]].WriteEndElement();
        }

        public void XML_StringWriter_WriteString(int handle, string text)
        {
            xmlwriters[xmlwriterhandles[handle]].WriteString(text);
        }

        public void XML_StringWriter_WriteAttribute(int handle, string name, string value)
        {
            xmlwriters[xmlwriterhandles[handle]].WriteAttributeString(name, value);
        }

        public string XML_CloseStringWriter(int handle)
        {
            // WriteEndDocument closes any elements still open before the writer is closed.
            xmlwriters[xmlwriterhandles[handle]].WriteEndDocument();
            xmlwriters[xmlwriterhandles[handle]].Close();
            // The text is taken after Close, so all buffered output has reached the builder.
            string result = strbuild[xmlwriterhandles[handle]].ToString();
            // Example: three writers at indices 0, 1 and 2; closing the one at 0 copies the writer
            // and builder from 2 into 0, repoints the handle that held 2 to 0, then shrinks
            // strbuild to 2.
            if (xmlwriterhandles[handle] != strbuild.Length - 1)
            {
                Array.Copy(strbuild, strbuild.Length - 1, strbuild, xmlwriterhandles[handle], 1);
                // xmlwriters has a fixed size, so strbuild.Length - 1 is used as the index of the
                // last live writer.
                Array.Copy(xmlwriters, strbuild.Length - 1, xmlwriters, xmlwriterhandles[handle], 1);
                for (int cnt = 0; cnt < 20; cnt++)
                {
                    if (xmlwriterhandles[cnt] == strbuild.Length - 1)
                    {
                        xmlwriterhandles[cnt] = xmlwriterhandles[handle];
                        break;
                    }
                }
            }
            // Runs after the repointing loop, which needs the old index still stored under this
            // handle.
            xmlwriterhandles[handle] = -1;
            Array.Resize(ref strbuild, strbuild.Length - 1);
            return result;
        }

        public int XML_OpenStringWriter()
        {
            int newhandle, cnt;
            XmlWriterSettings xws;
            if (!is_writer_init)
            {
                for (cnt = 0; cnt < 20; cnt++) xmlwriterhandles[cnt] = -1; //No Files Open
                is_writer_init = true;
            }
            newhandle = 0;
            // Takes the lowest free handle; 20 means all are in use, and -1 is returned before
            // anything is allocated.
            for (newhandle = 0; newhandle < 20; newhandle++) if (xmlwriterhandles[newhandle] == -1) break;
            if (newhandle == 20) return -1;
            Array.Resize(ref strbuild, strbuild.Length + 1);
            xmlwriterhandles[newhandle] = strbuild.Length - 1;

            xws = new XmlWriterSettings();
            xws.Indent = true;
            strbuild[xmlwriterhandles[newhandle]] = new StringBuilder();
            xmlwriters[xmlwriterhandles[newhandle]] = XmlWriter.Create(strbuild[xmlwriterhandles[newhandle]], xws);
            // Writes the XML declaration, so every result starts with it.
            xmlwriters[xmlwriterhandles[newhandle]].WriteStartDocument();
            return newhandle;
        }

        //READER COMMANDS

        public string XML_ReadNode(int handle, string node)
        {
            string[] nodes = new string[0];
            return XML_ReadNode(handle, node, "", false, ref nodes);
        }

        public string XML_ReadNode(int handle, string node, string attribute)
        {
            string[] nodes = new string[0];
            return XML_ReadNode(handle, node, attribute, false, ref nodes);
        }

        public string XML_ReadNode(int handle, string node, ref string[] nodes)
        {
            return XML_ReadNode(handle, node, "", true, ref nodes);
        }

        /// <summary>
        /// An empty attribute returns the inner XML of the found node. A non-empty attribute
        /// returns that attribute's value. When readinnernodes is true, the method first collects
        /// node names into nodes until it reaches a node named like the last path segment.
        /// </summary>
        public string XML_ReadNode(int handle, string node, string attribute, bool readinnernodes, ref string[] nodes)
        {
            XmlTextReader reader = new XmlTextReader(xmltext[xmltexthandles[handle]], XmlNodeType.Document, null);
            // With no resolver, external DTDs and entities are not fetched.
            reader.XmlResolver = null;
            XML_FindNode(ref reader, node);

            if (readinnernodes)
            {
                string name;
                string[] nds = node.Split('/');
                name = nds[nds.Length - 1];
                // Example: for "root/item", the name of each following node is appended to nodes,
                // with "" for text and whitespace, until a node named "item" is reached, such as
                // its end tag.
                while (true)
                {
                    if (!reader.Read()) break;
                    if (reader.Name == name) break;
                    Array.Resize(ref nodes, nodes.Length + 1);
                    nodes[nodes.Length - 1] = reader.Name;
                }
            }

            if (attribute != "")
            {
                if (reader.AttributeCount == 0) return "";
                if (!reader.MoveToAttribute(attribute)) return "";
                return reader.ReadContentAsString();
            }
            else return reader.ReadInnerXml();
        }

        public string XML_ReadAttribute(int handle, string attribute, ref bool found)
        {
            // Set first, so a caller can tell a missing attribute from an empty value.
            found = false;
            // Reads from the cursor left by XML_ReadFirstNode or XML_ReadNextNode, whichever
            // document that was.
            XmlTextReader reader = oldxml;
            if (reader.AttributeCount == 0) return "";
            // MoveToAttribute leaves the cursor on the attribute; the next Read in
            // XML_ReadNextNode moves on to the following node.
            if (!reader.MoveToAttribute(attribute)) return "";
            found = true;
            return reader.ReadContentAsString();
        }

        public string XML_ReadAttribute(int handle, string attribute)
        {
            XmlTextReader reader = oldxml;
            if (reader.AttributeCount == 0) return "";
            if (!reader.MoveToAttribute(attribute)) return "";
            return reader.ReadContentAsString();
        }

        public string XML_ReadFirstNode(int handle)
        {
            // Each call starts a new reader at the beginning of the text.
            XmlTextReader reader = new XmlTextReader(xmltext[xmltexthandles[handle]], XmlNodeType.Document, null);
            reader.XmlResolver = null;
            // "<--ENDXML-->" is the marker for no more nodes, as in XML_ReadNextNode.
            if (!reader.Read()) return "<--ENDXML-->";
            oldxml = reader;
            return reader.Name;
        }

        public string XML_ReadNextNode(int handle)
        {
            XmlTextReader reader = oldxml;
            if (!reader.Read()) return "<--ENDXML-->";
            oldxml = reader;
            return reader.Name;
        }

        public int XML_OpenFile(string xmlfragment)
        {
            // An empty file name makes the overload use the fragment text directly.
            return XML_OpenFile("", xmlfragment);
        }

        public int XML_OpenFile(string filename, string xmlfragment)
        {
            int cnt, newhandle;

            if (!is_reader_init)
            {
                for (cnt = 0; cnt < 20; cnt++) xmltexthandles[cnt] = -1; //No Files Open
                is_reader_init = true;
            }

            newhandle = 0;
            for (newhandle = 0; newhandle < 20; newhandle++) if (xmltexthandles[newhandle] == -1) break;
            if (newhandle == 20) return -1;
            // A missing file is rejected before any slot is allocated.
            if (filename != "" && !File.Exists(filename)) return -1;
            Array.Resize(ref xmltext, xmltext.Length + 1);
            xmltexthandles[newhandle] = xmltext.Length - 1;
            if (filename != "") xmltext[xmltexthandles[newhandle]] = File.ReadAllText(filename, Encoding.UTF8);
            else xmltext[xmltexthandles[newhandle]] = xmlfragment;
            // Empty text gives the slot back and returns -1, so no handle ever holds empty text.
            if (xmltext[xmltexthandles[newhandle]] == "")
            {
                Array.Resize(ref xmltext, xmltext.Length - 1);
                xmltexthandles[newhandle] = -1;
                return -1;
            }
            return newhandle;
        }

        public void XML_CloseFile(int handle)
        {
            // Rejects handles above 19 and -1.
            if (handle > xmltexthandles.Length - 1 | handle == -1) return;
            // Same swap with the last element as in XML_CloseStringWriter, so xmltext stays
            // without gaps.
            if (xmltexthandles[handle] != xmltext.Length - 1)
            {
                Array.Copy(xmltext, xmltext.Length - 1, xmltext, xmltexthandles[handle], 1);
                for (int cnt = 0; cnt < 20; cnt++)
                {
                    if (xmltexthandles[cnt] == xmltext.Length - 1)
                    {
                        xmltexthandles[cnt] = xmltexthandles[handle];
                        break;
                    }
                }
            }
            xmltexthandles[handle] = -1;
            Array.Resize(ref xmltext, xmltext.Length - 1);
        }

        /// <summary>
        /// Walks the reader to the node named by a slash-separated path and leaves it standing
        /// there. While a segment other than the last is being matched, non-matching elements are
        /// skipped whole, so only children of matched ancestors are searched. The last segment is
        /// matched at any depth. End tags carry names too, so they can match.
        /// </summary>
        private bool XML_FindNode(ref XmlTextReader reader, string node)
        {
            string[] nodes = node.Split('/');
            int nodecnt = nodes.Length - 1;
            int ncnt = 0;
            bool read = true;
            while (true)
            {
                // After a Skip the reader already stands on the next node, which must be checked too.
                if (read && !reader.Read()) break;
                read = true;
                // Text and whitespace nodes have an empty name and never match.
                if (reader.Name == "") continue;
                if (reader.Name == nodes[ncnt]) // First node match.
                {
                    if (ncnt != nodecnt) ncnt++; //next node because not the last of the nodes to find.
                    else
                    {
                        break;
                    }
                }
                else
                {
                    if (ncnt != nodecnt)
                    {
                        reader.Skip(); //Skip this node and continue search
                        read = false;
                    }
                }

            }
            // Always true; the reader's position shows the result, and it is at end of file when
            // nothing matched.
            return true;
        }

    }
}
