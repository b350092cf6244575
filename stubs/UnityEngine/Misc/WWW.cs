// Stand-in for UnityEngine's WWW and WWWForm (Unity engine, not rebuilt): WWW fetches its URL at once over real
// HTTP (or reads a file:// URL) and is a yield instruction that waits until the reply is in; WWWForm builds a
// url-encoded form body.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly Task<WebResult> transfer;
        private Texture2D decoded;

        public WWW(string url)
        {
            this.url = url;
            transfer = WebTransfer.Send("GET", url, null, null);
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return transfer.IsCompleted; }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        /// <summary>Null on success; the network error, or the HTTP status of a reply of 400 or more.</summary>
        public string error
        {
            get
            {
                if (!isDone)
                {
                    return null;
                }
                WebResult r = transfer.Result;
                if (r.NetworkError != null)
                {
                    return r.NetworkError;
                }
                return r.ResponseCode >= 400 ? r.ResponseCode + " " + r.Status : null;
            }
        }

        public byte[] bytes
        {
            get { return isDone ? transfer.Result.Data : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        /// <summary>The reply decoded as an image; data that is no image gives Unity's small 8x8 stand-in texture.</summary>
        public Texture2D texture
        {
            get
            {
                if (decoded == null && isDone && error == null)
                {
                    decoded = new Texture2D(2, 2);
                    if (!decoded.LoadImage(bytes))
                    {
                        decoded = new Texture2D(8, 8);
                    }
                }
                return decoded;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (isDone && error == null)
            {
                tex.LoadImage(bytes);
            }
        }

        public void Dispose()
        {
        }
    }

    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
            }
        }

        public byte[] data
        {
            get
            {
                StringBuilder body = new StringBuilder();
                foreach (KeyValuePair<string, string> f in fields)
                {
                    body.Append(body.Length > 0 ? "&" : "").Append(WebUtility.UrlEncode(f.Key)).Append('=')
                        .Append(WebUtility.UrlEncode(f.Value));
                }
                return Encoding.UTF8.GetBytes(body.ToString());
            }
        }
    }
}
