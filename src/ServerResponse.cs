/*
 * Wraps a decoded JSON object from the server and offers forgiving typed readers over it. Parse
 * builds one from a BestHTTP reply, and any transport failure, HTTP failure or non-object body
 * marks the response failed with an error code and message. A body holding an _error object is
 * marked failed by the constructor. Most readers return a default (0, empty string, MinValue,
 * false or null) when data is null, the key is missing or the value won't parse. Checking
 * ContainsKey is therefore the way to tell a missing key from a real zero.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using BestHTTP;
using BestHTTP.JSON;

public class ServerResponse
{
    private Dictionary<String, System.Object> data;

    public ServerResponse(Dictionary<string, object> dataParam, System.Object sender = null)
    {
        this.data = dataParam;
        this.Sender = sender;
        this.IsSuccess = true;

        // parse error
        if (this.data != null && this.data.ContainsKey("_error")) {
            Dictionary<string, object> error = dataParam["_error"] as Dictionary<string, object>;
            this.ErrorCode = error["http_code"].ToString();
            this.ErrorMessage = error["message"].ToString();
            this.IsSuccess = false;
        }
    }

    public ServerResponse(string url, Dictionary<string, object> dataParam, System.Object sender = null) : this(dataParam, sender)
    {
        this.Url = url;
    }

    public String Url { get; private set; }
    public bool IsSuccess { get; private set; }
    public String ErrorCode { get; private set; }
    public String ErrorMessage { get; private set; }
    public System.Object Sender { get; private set; }

    public bool GetBool(string key, bool defaultVal = false)
    {
        bool val = defaultVal;
        if (data != null && data.ContainsKey(key)) {
            // Values become text by concatenation, so a decoded bool true turns into "True", which
            // TryParse accepts. A null value becomes empty text and falls back to the default.
            if (!bool.TryParse(data[key] + string.Empty, out val)) {
                val = defaultVal;
            }
        }

        return val;
    }

    public int GetInt(string key)
    {
        int val = 0;
        if (data != null && data.ContainsKey(key)) {
            // TryParse leaves 0 on failure, so text such as "5.5" gives 0 rather than 5.
            int.TryParse(data[key] + string.Empty, out val);
        }
        return val;
    }

    public float GetFloat(string key)
    {
        float val = 0f;
        if (data != null && data.ContainsKey(key)) {
            float.TryParse(data[key] + string.Empty, out val);
        }
        return val;
    }

    public double GetDouble(string key)
    {
        double val = 0d;
        if (data != null && data.ContainsKey(key)) {
            double.TryParse(data[key] + string.Empty, out val);
        }
        return val;
    }

    public string GetString(string key)
    {
        string val = string.Empty;
        if (data != null && data.ContainsKey(key)) {
            val = data[key] + string.Empty;
        }
        return val;
    }

    public DateTime GetDateTime(string key)
    {
        // DateTime.MinValue marks both a missing key and unparseable text, because TryParse also
        // sets MinValue on failure.
        DateTime val = DateTime.MinValue;
        if (data != null && data.ContainsKey(key)) {
            DateTime.TryParse(data[key] + string.Empty, out val);
        }
        return val;
    }

    public Dictionary<string, object> GetData()
    {
        return data;
    }

    public List<System.Object> GetList(string key)
    {
        List<System.Object> list = null;
        if (data != null && data.ContainsKey(key)) {
            // The as-cast yields null when the value is not a list, the same result as a missing
            // key.
            list = data[key] as List<System.Object>;
        }
        return list;
    }

    public List<int> GetIntList(string key)
    {
        List<int> list = new List<int>();
        List<System.Object> rawList = GetList(key);

        // A missing or non-list key is logged but still returns an empty list, never null.
        if (rawList == null) {
            Debug.LogError("can't parse key:" + key);
        } else {
            for (int i = 0; i < rawList.Count; i++) {
                int n = 0;
                // An element that won't parse becomes 0, so the result keeps the same length and
                // order as the source list.
                int.TryParse(rawList[i] + string.Empty, out n);
                list.Add(n);
            }
        }

        return list;
    }

    public ServerResponse GetServerResponse(string key)
    {
        ServerResponse serverResponse = null;
        if (data != null && data.ContainsKey(key)) {
            try {
                // The cast throws when the value is not an object, and the empty catch turns that
                // into a null result.
                serverResponse = new ServerResponse((Dictionary<string, System.Object>)data[key], null);
            } catch {
            }
        }
        return serverResponse;
    }

    public List<ServerResponse> GetServerResponseList(string key)
    {
        List<ServerResponse> serverResponseList = null;
        if (data != null && data.ContainsKey(key)) {
            try {
                // If the value is not a list, the result stays null. If an element is not an
                // object, the loop stops there and the elements read so far are returned.
                List<System.Object> objectList = (List<System.Object>)data[key];
                serverResponseList = new List<ServerResponse>();

                ServerResponse serverResponse;
                foreach (System.Object d in objectList) {
                    serverResponse = new ServerResponse((Dictionary<string, System.Object>)d, null);
                    serverResponseList.Add(serverResponse);
                }
            } catch {
            }
        }
        return serverResponseList;
    }

    public Texture2D GetTexture2D(string key)
    {
        Texture2D texture2D = null;
        if (data != null && data.ContainsKey(key)) {
            // Unlike the other readers, this uses a direct cast with no catch, so a value of
            // another type throws.
            texture2D = (Texture2D)data[key];
        }

        return texture2D;
    }

    public override string ToString()
    {
        return string.Format("[ServerResponse: url={0}, data={1}, success={2}, error_code={3}, error_msg={4}]", Url, Json.Encode(data), IsSuccess, ErrorCode, ErrorMessage);
    }

    public bool ContainsKey(string key) {
        return data != null && data.ContainsKey(key);
    }

    public static ServerResponse Parse(string url, HTTPResponse response, System.Object sender = null)
    {
        // Starting from an empty dictionary lets a successful reply with an empty body count as
        // success with no keys.
        Dictionary<string, System.Object> data = new Dictionary<string, object>();
        if (response != null && response.IsSuccess && !string.IsNullOrEmpty(response.DataAsText)) {
            try {
                data = Json.Decode(response.DataAsText) as Dictionary<string, System.Object>;
            } catch {
            }
        }

        ServerResponse serverResponse = new ServerResponse(url, data, sender);

        // A body that doesn't decode to an object leaves data null and fails the response.
        if (response == null || !response.IsSuccess || data == null) {
            serverResponse.IsSuccess = false;
            if (response == null) {
                // A null HTTPResponse means no reply arrived at all, so a fixed code and message
                // stand in for the missing status.
                serverResponse.ErrorCode = "Unknown";
                serverResponse.ErrorMessage = "Couldn't connect to server";
            } else {
                // Otherwise the HTTP status number, such as 500, and the status message become the
                // error fields.
                serverResponse.ErrorCode = response.StatusCode.ToString();
                serverResponse.ErrorMessage = response.Message;
            }
        }

        return serverResponse;
    }
}
