using System.IO;
using System.Net;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// The state of one licence activation request, handed between its callbacks.
    /// </summary>
    public class RequestState
    {
        /// <summary>
        /// The fields are public so each asynchronous callback can pick up what the previous one
        /// stored.
        /// </summary>
        public HttpWebRequest Request;
        public HttpWebResponse Response;
        public Stream RequestStream;
        public byte[] data1;
        public byte[] data2;
        public bool IsSuccess;
        public string ResponseString;
        public string FailureString;
        public string progress;
    }
}
