/*
 * Builds and sends one BestHTTP request whose fields go in a URL-encoded form; Get and Post only
 * fix the method. The call returns at once, and BestHTTP later calls callback with the request and
 * its response.
 */
using BestHTTP;
using BestHTTP.Forms;
using System;
using System.Collections.Generic;

namespace VELSALIO.Web
{
    public static class Http
    {
        public static void Request(string url, HTTPMethods method, IDictionary<string, string> fields, OnRequestFinishedDelegate callback, bool encrypt = true)
        {
            HTTPRequest req = new HTTPRequest(new Uri(url), callback);
            req.MethodType = method;
            req.FormUsage = BestHTTP.Forms.HTTPFormUsage.UrlEncoded;
            // A null fields leaves the form empty.
            if(fields != null)
            {
                foreach (var field in fields)
                {
                    req.AddField(field.Key, field.Value);
                }
            }
            //http timeout
            req.ConnectTimeout = TimeSpan.FromSeconds(IVConfig.IV_TIMEOUT_BESTHTTP);
            // Uses the same number of seconds as the connect limit above, so the whole request,
            // connecting included, must finish within IV_TIMEOUT_BESTHTTP.
            req.Timeout = TimeSpan.FromSeconds(IVConfig.IV_TIMEOUT_BESTHTTP);
            req.Send();
        }

        public static void Get(string url, IDictionary<string, string> fields, OnRequestFinishedDelegate callback, bool encrypt = true)
        {
            Request(url, HTTPMethods.Get, fields, callback, encrypt);
        }

        public static void Post(string url, IDictionary<string, string> fields, OnRequestFinishedDelegate callback, bool encrypt = true)
        {
            Request(url, HTTPMethods.Post, fields, callback, encrypt);
        }
    }
}
