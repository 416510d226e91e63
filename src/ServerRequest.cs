/*
 * Builds and sends one HTTP call to the game server through BestHTTP. Callers create a request for
 * an endpoint path, add body fields with AddData, and then call Send. Send encodes the fields as
 * UTF-8 JSON, signs that body with HMAC-MD5, appends device, version, time and signature to the
 * URL as query parameters, sets headers and sends. The completion lambda turns the HTTP reply into
 * a ServerResponse, logs both sides in test mode, and hands the result to the callback.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using BestHTTP;
using BestHTTP.JSON;

public delegate void RequestFinishedDelegate(ServerResponse response);

public class ServerRequest
{
    public static string baseUrl = "https://api.example"; // the start and the tests point it at the game server stand-in
    private string url;
    private HTTPMethods requestMethod;
    private Dictionary<string, System.Object> data;

	public ServerRequest(string endpointPath)
	{
        // There is no separator between the two parts, so paths must start with "/"; for example,
        // baseUrl plus "/player/register" yields the full address. baseUrl is read once, at
        // construction.
        url = string.Format("{0}{1}", baseUrl, endpointPath);
		data = new Dictionary<string, System.Object>();
        requestMethod = HTTPMethods.Post;
	}

    public ServerRequest(string endointPath, HTTPMethods httpMethod) : this(endointPath)
    {
        requestMethod = HTTPMethods.Get;
    }

    public byte[] rawData { get; private set; }

    public void AddData(string key, System.Object value)
    {
        // Uses indexer assignment, so adding the same key twice keeps the last value instead of
        // throwing.
        this.data[key] = value;
    }

    public void Send(RequestFinishedDelegate requestCallback, System.Object sender)
    {
        // rawData must be set before GetUrlParams runs, because the signature hashes it; for GET
        // the body is signed but never sent.
        rawData = Encoding.UTF8.GetBytes(Json.Encode(data));
        // url is changed in place, so a second Send on the same instance would append a second
        // query string. The Url reported on the response includes this query.
        url = string.Format("{0}{1}", url, GetUrlParams());

        LogRequest();

        // send
        HTTPRequest request = new HTTPRequest(new Uri(url), requestMethod, (origReq, response) => {
            // The lambda captures url after the query has been appended. A null requestCallback is
            // tolerated, and the parsed response is then only logged.
            ServerResponse serverResponse = ServerResponse.Parse(url, response, sender);
            LogResponse(response, serverResponse);

            if (requestCallback != null) {
                requestCallback.Invoke(serverResponse);
            }
        });

        request.MethodType = requestMethod;
        request.SetHeader("X-HTTP-Method-Override", requestMethod.ToString().ToUpper());
        request.SetHeader("Accept", "application/vnd.evtazo.btb4-v1.0+json");
        // The Authorization header is added only when a token exists; before that, requests go out
        // without it.
        if (!string.IsNullOrEmpty(Singleton<AccountModel>.instance.authToken)) {
            request.SetHeader("Authorization", string.Format("token {0}", Singleton<AccountModel>.instance.authToken));
        }
        // Content-Type and the body are attached only for POST, matching the constructors' default
        // method.
        if (requestMethod == HTTPMethods.Post) {
            request.SetHeader("Content-Type", "application/json; charset=UTF-8");
            request.RawData = rawData;
        }
        request.Send();
    }

    public void Send(RequestFinishedDelegate requestCallback) {
        Send(requestCallback, null); 
    }

    private string GetUrlParams()
    {
        string param;
        DateTime now = DateTime.Now;
        // time uses the local clock's ticks and dummy uses seconds since startup, so two otherwise
        // identical requests still get different URLs.
        param = string.Format("?d={0}&v={1}&time={2}&dummy={3}&s={4}",
                              GameModel.deviceType.ToString().ToLower(),
                              GameModel.appVersion,
                              now.Ticks.ToString(),
                              Time.time,
                              GetSignature());
        return param;
    }

	public override string ToString()
	{
        return string.Format("[ServerRequest: url={0}, method={1}, data={2}]", url, requestMethod.ToString(), Json.Encode(data));
	}

    private string GetSignature()
    {
        string signatureKey = GetSignatureKey();
        HMACMD5 hmac = new HMACMD5(Encoding.UTF8.GetBytes(signatureKey));
        var data = hmac.ComputeHash(rawData);
        // Each hash byte becomes two lowercase hex digits, so the 16-byte MD5 MAC yields a
        // 32-character signature.
        var sBuilder = new StringBuilder();
        for (int i = 0; i < data.Length; i++)
        {
            sBuilder.Append(data[i].ToString("x2"));
        }
        return sBuilder.ToString();
    }

    private string GetSignatureKey()
    {
        string adID = Singleton<AccountModel>.instance.adID;
        char[] chars = adID.ToCharArray();
        return string.Empty + chars[1] + chars[0] + chars[3];
    }

    private void LogRequest() {
        if (GameModel.isTestMode)  {
            Debug.Log(this);
        }
    }

    private void LogResponse(HTTPResponse response, ServerResponse serverResponse) {
        if (GameModel.isTestMode) {
            if (response != null && response.IsSuccess && serverResponse.IsSuccess) {
                Debug.Log(serverResponse);
            } else {
                Debug.LogError(serverResponse);
            }
        }
    }
}
