/*
 * Plain data holder for a tag: its name, inner text, position, length, level and a
 * string-to-string Data dictionary, which the constructor creates empty.
 */
namespace SolbeLor.SpectanoEngine.Common.Data
{
    public class TagInfo
    {
        public TagInfo()
        {
            Data = new EasyDictionary<string, string>();
        }

        public string TagName { get; set; }
        public string InnerText { get; set; }
        public int Position { get; set; }
        public int Length { get; set; }
        public EasyDictionary<string, string> Data { get; set; }
        public int Level { get; set; }
    }
}
