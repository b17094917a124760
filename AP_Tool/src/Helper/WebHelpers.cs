/*
 * Sends one HTTP request with form-style parameters and returns the whole response body as a byte
 * array, with 0 for success and 1 for any failure.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace AP_Tool.Helper
{

    public static class WebHelpers
    {
        public static Int32 HttpRequest(string httpPage, string method, out byte[] data, Tuple<string, string>[] parameters, string[] headers)
        {
            data = null;
            try
            {
                string payload = "";
                // Parameters are joined as name=value pairs separated by '&', e.g. ("a","1") and
                // ("b","2") give "a=1&b=2"; names and values are inserted as given.
                if (parameters != null && parameters.Count() > 0)
                {
                    // join the arguments into a string
                    foreach (var pair in parameters)
                    {
                        payload += pair.Item1 + "=" + pair.Item2 + "&";
                    }

                    payload = payload.TrimEnd('&');
                }

                // combine the rest 
                if (!method.Equals("POST"))
                {
                    // For any method other than exactly "POST" (case-sensitive) the payload goes
                    // into the query string; with no parameters the URL simply ends in "?".
                    httpPage = httpPage + "?" + payload;
                }

                HttpWebRequest wrGETURL;
                wrGETURL = (HttpWebRequest)WebRequest.Create(httpPage);

                wrGETURL.ContentType = "application/x-www-form-urlencoded";
                wrGETURL.Method = method;
                // Timeout (3 s) limits getting the response, and ReadWriteTimeout (10 s) limits
                // each read or write on the streams.
                wrGETURL.Timeout = 3 * 1000;
                wrGETURL.ReadWriteTimeout = 10 * 1000;

                // add header
                if (headers != null && headers.Count() > 0)
                {
                    foreach (var header in headers)
                    {
                        // Each header string must be in "Name: value" form for
                        // WebHeaderCollection.Add.
                        wrGETURL.Headers.Add(header);
                    }
                }

                if (method.Equals("POST"))
                {
                    // encode the request
                    byte[] requestBytes = Encoding.UTF8.GetBytes(payload);
                    // For POST the UTF-8 payload is the body, and ContentLength must be set to its
                    // byte count before the request stream is opened.
                    wrGETURL.ContentLength = requestBytes.Length;
                    // write the data to post
                    System.IO.Stream reqStream = wrGETURL.GetRequestStream();
                    reqStream.Write(requestBytes, 0, requestBytes.Length);
                    reqStream.Close();
                }

                System.IO.Stream objStream;
                objStream = ((HttpWebResponse)(wrGETURL.GetResponse())).GetResponseStream();

                // The buffer starts at 16 KiB and is filled up to 1024 bytes per read; it grows by
                // 16 KiB once fewer than 1024 bytes would fit, e.g. after 16 full reads pos is
                // 16384 and size becomes 32768.
                int size = 1024 * 16;
                data = new byte[size];
                Int32 bufsize = 1024;
                Int32 pos = 0;

                Int32 len = 0;
                // read data as long as available
                while ((len = objStream.Read(data, pos, bufsize)) != 0)
                {
                    pos += len;
                    if ((pos + bufsize) > size)
                    {
                        size += (1024 * 16);
                        Array.Resize(ref data, size);
                    }
                }

                // Trims the buffer to the bytes actually received.
                Array.Resize(ref data, pos);
            }
            catch (Exception e)
            {
                // On failure data keeps its state at that point: null if the error came before the
                // buffer was allocated.
                Console.WriteLine("Exception at http request:" + e.Message);
                return 1;
            }

            return 0;
        }


    }
}
