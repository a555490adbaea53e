// Stand-in for the Unity engine: WWW, a real HTTP request on a background thread, and WWWForm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine;

// Its fields go out as application/x-www-form-urlencoded.
public class WWWForm
{
    readonly StringBuilder fields = new StringBuilder();

    public void AddField(string fieldName, string value) => fields.Append(fields.Length > 0 ? "&" : "").Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value ?? ""));
    public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    public byte[] data => Encoding.UTF8.GetBytes(fields.ToString());
}

// A POST with the form's fields, or a GET without a form. text is the reply body, null on failure (error says why);
// texture holds the bytes when the request succeeded. A coroutine that yields it waits until isDone.
public class WWW : CustomYieldInstruction
{
    volatile bool done;
    string failure;
    byte[] content;
    Texture2D picture;

    public WWW(string url, WWWForm form = null)
    {
        new Thread(() => fetch(url, form?.data)) { IsBackground = true }.Start();
    }

    void fetch(string url, byte[] post)
    {
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Proxy = null;
            request.KeepAlive = false;
            request.Timeout = 30000;
            if (post != null)
            {
                request.Method = "POST";
                request.ServicePoint.Expect100Continue = false;
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = post.Length;
                using (Stream s = request.GetRequestStream())
                {
                    s.Write(post, 0, post.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (MemoryStream m = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(m);
                content = m.ToArray();
            }
        }
        catch (WebException e)
        {
            failure = e.Response is HttpWebResponse r ? (int)r.StatusCode + " " + r.StatusDescription : e.Message;
        }
        catch (Exception e)
        {
            failure = e.Message;
        }
        done = true;
    }

    public bool isDone => done;
    public override bool keepWaiting => !done;
    public string error => done ? failure : null;
    public byte[] bytes => done && failure == null ? content : null;
    public string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);
    public Texture2D texture => bytes == null ? null : picture ?? (picture = new Texture2D(2, 2) { bytes = bytes });
}
