// Replacement for Hound.Text.LocalizedTextDictionary: texts by key and their font, read from <Content>/<name>.xml.
//
// XML shape (XmlSerializer):
// <LocalizedTextDictionary Font="msuigothic">      Font: the SpriteFontEx asset the texts are drawn with
//   <Text Key="error1">Error</Text>                  one entry per key; the element's content is the text
//   <Text Key="profile_01">First line
// second line</Text>                                 (line breaks are kept)
// </LocalizedTextDictionary>
// A key that is not in the list gives the key itself.
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using Hound.Graphics;

namespace Hound.Text
{
    [XmlRoot("LocalizedTextDictionary")]
    public class LocalizedTextDictionary : IContentLoaded
    {
        readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        [XmlAttribute("Font")] public string FontName { get; set; }

        [XmlElement("Text")] public List<LocalizedTextEntry> Entries { get; set; } = new List<LocalizedTextEntry>();

        [XmlIgnore] public SpriteFontEx Font { get; set; }

        public string this[string key]
        {
            get
            {
                if (key == null)
                    return "";
                string text;
                return texts.TryGetValue(key, out text) ? text : key;
            }
        }

        public void OnLoaded(ContentManager content)
        {
            texts.Clear();
            foreach (LocalizedTextEntry entry in Entries)
                texts[entry.Key] = entry.Value ?? "";
            if (!string.IsNullOrEmpty(FontName))
                Font = content.Load<SpriteFontEx>(FontName);
        }
    }

    public class LocalizedTextEntry
    {
        [XmlAttribute] public string Key { get; set; }
        [XmlText] public string Value { get; set; }
    }
}
