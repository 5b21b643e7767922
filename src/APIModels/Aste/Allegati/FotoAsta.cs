/*
 * Holds a photo's display name, its URL and its file path.
 */
namespace APIModels.Aste.Allegati
{
    public class FotoAsta
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string FilePath { get; set; }
    }
}
