namespace ArtHistoryFlashcards.wcover2
{
    /// <summary>
    /// The texts LinkedImagesWindow shows, and where linked images are kept: the URL
    /// attribute of an image asset, the attribute naming its downloaded copy and the folder of
    /// the copies.
    /// </summary>
    public static class Resource
    {
        public const string downloadinginprogress = "Downloading linked images...";
        public const string downloadproressover = "Downloaded ";
        public const string progressof = " of ";
        public const string totalcovers = " images";
        public const string progressfailed = " Some images could not be downloaded ";
        public const string progressfailed2 = " failed of ";
        public const string downloadfinished = " Download finished.";
        public const string deletingimagesfromlocalstorage = "Removing downloaded images...";
        public const string deletingdownloadproressover = "Removed ";
        public const string deletedimagesdone = " Done.";
        public const string URL = "URL";
        public const string Image = "Image";
        public const string CoverStoragePath = Constants.ImagesDir;
    }
}
