// Stand-in for BestHTTP's request and response (BestHTTP), with the members the game calls.
// A request keeps its method, headers, body and timeout; Send() queues it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Head,
        Post,
        Put,
        Delete
    }

    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        readonly string text;

        public HTTPResponse(string text)
        {
            this.text = text;
        }

        public string DataAsText
        {
            get { return text; }
        }
    }

    /// <summary>A coroutine that yields the request, or StartCoroutine given it, waits until it is done.</summary>
    public class HTTPRequest : IEnumerator
    {
        internal readonly Uri uri;
        internal readonly HTTPMethods method;
        internal readonly OnRequestFinishedDelegate callback;
        internal readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
        public byte[] RawData;
        public HTTPResponse Response;
        public HTTPRequestStates State = HTTPRequestStates.Initial;

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            this.uri = uri;
            method = methodType;
            this.callback = callback;
        }

        public void AddHeader(string name, string value)
        {
            headers[name] = value;
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Queued;
            return this;
        }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return State < HTTPRequestStates.Finished;
        }

        public void Reset()
        {
        }
    }
}
