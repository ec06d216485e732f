// Stand-in for BestHTTP's request and response (BestHTTP), with the members the game calls: real
// HTTP through System.Net.Http with the request's method, headers, body and connect timeout. As in
// BestHTTP, the callback runs on the game's frame loop, with a null response when the server can't
// be reached.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    /// <summary>
    /// Only three methods here; BestHTTP's enum also has Head, Delete, Patch and others.
    /// </summary>
    public enum HTTPMethods
    {
        Get,
        Post,
        Put
    }

    /// <summary>
    /// Only four states here: any request that fails ends in Error, where BestHTTP also has Queued,
    /// Aborted, ConnectionTimedOut and TimedOut.
    /// </summary>
    public enum HTTPRequestStates
    {
        Initial,
        Processing,
        Finished,
        Error
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        readonly string text;

        internal HTTPResponse(string text, bool isSuccess)
        {
            this.text = text;
            IsSuccess = isSuccess;
        }

        /// <summary>Whether the server answered with a 2xx status.</summary>
        public bool IsSuccess { get; }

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

        static readonly Dictionary<TimeSpan, HttpClient> clients = new Dictionary<TimeSpan, HttpClient>();

        static HttpClient Client(TimeSpan connectTimeout)
        {
            lock (clients)
            {
                HttpClient client;
                if (!clients.TryGetValue(connectTimeout, out client))
                {
                    client = new HttpClient(new SocketsHttpHandler { ConnectTimeout = connectTimeout });
                    clients[connectTimeout] = client;
                }
                return client;
            }
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
            string contentType = null;
            foreach (KeyValuePair<string, string> header in headers)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = header.Value;
                else message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (RawData != null)
            {
                message.Content = new ByteArrayContent(RawData);
                if (contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            Engine.requestsInFlight++;
            Client(ConnectTimeout).SendAsync(message).ContinueWith(Received);
            return this;
        }

        void Received(Task<HttpResponseMessage> sent)
        {
            HTTPResponse response = null;
            try
            {
                response = new HTTPResponse(sent.Result.Content.ReadAsStringAsync().Result, sent.Result.IsSuccessStatusCode);
            }
            catch (AggregateException)
            {
            }
            Engine.Post(() =>
            {
                Engine.requestsInFlight--;
                Response = response;
                State = response == null ? HTTPRequestStates.Error : HTTPRequestStates.Finished;
                if (callback != null) callback(this, response);
            });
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
