/*
 * Pairs a save file's name with its loaded XML document.
 */
using System.Xml.Linq;

namespace GaltaVik
{
    public class SaveGameInfo
    {
        public XDocument XDoc { get; set; }
        public string FileName { get; set; }

        public SaveGameInfo(string fileName, XDocument xDoc)
        {
            XDoc = xDoc;
            FileName = fileName;
        }
    }
}
