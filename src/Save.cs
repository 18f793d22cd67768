/*
 * Writes a list of Rectan records to an XML file with XmlSerializer and reads it back, replacing
 * the current list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace editor
{
    public class Save
    {
        public List<Rectan> List_L_Rectan = new List<Rectan>();

        public void save_all(string name_File) {
            XmlSerializer xml = new XmlSerializer(typeof(Save));
            // StreamWriter creates the file or overwrites an existing one.
            StreamWriter writer = new StreamWriter(name_File);

            xml.Serialize(writer,this);
            writer.Close();
        }

        public void load_all(string name_File) {
            XmlSerializer xml = new XmlSerializer(typeof(Save));
            // FileMode.Open throws if the file does not exist, which leaves the list unchanged.
            using (FileStream fs = new FileStream(name_File,FileMode.Open))
            {
                Save _Save = (Save)xml.Deserialize(fs);
                List_L_Rectan = _Save.List_L_Rectan;
            }
        }


    }
    public class Rectan {

        public double Set_top;
        public double Set_left;
        public double Hight;
    }
}
