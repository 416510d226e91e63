/*
 * Checks each info document named in GHConst.SERVER_INFO_FILES against a hash reported by the
 * server and downloads the ones that differ. Run asks ServerAPI for every document's hash and URL,
 * then builds one InfoDocUpdater per name. For each document whose local text hash differs from
 * the server hash, it starts a download. A finished download is written through
 * GHEncryption.SimpleEncrypt to the gamedata folder. The server hash is then stored in
 * PlayerPrefs, and GameController's InfoDocUpdatedDelegate is told the document's name.
 */
using FullInspector;
using SimpleServerResponseParserSample;
using System;

public class InfoDocsUpdater {

    private static string infoDocPathFormat;
    /// <summary>
    /// The static constructor runs before the class is first used, so the gamedata folder exists
    /// before any Update writes into it. The {0} in infoDocPathFormat is filled with the MD5 of the
    /// document name.
    /// </summary>
    static InfoDocsUpdater() {
        var folder = SaveModel.GetDocumentPath() + "gamedata/";
        if (!System.IO.Directory.Exists(folder))
        {
            System.IO.Directory.CreateDirectory(folder);
        }

        infoDocPathFormat = folder + "{0}.fadat";
    }


    public static void Run() {
        // If the version request fails, nothing is checked. The downloads started in the loop are
        // separate asynchronous requests, so they can finish in any order.
        ServerAPI.InfoFilesVersion(response => {
            if (response.IsSuccess)
            {
                ServerResponse info;
                InfoDocUpdater updater;
                string docName;
                for (int i = 0; i < GHConst.SERVER_INFO_FILES.Length; ++i)
                {
                    docName = GHConst.SERVER_INFO_FILES[i];
                    info = response.GetServerResponse(docName);
                    updater = new InfoDocUpdater(docName, info.GetString("hash"), info.GetString("url"));
                    if (updater.NeedsUpdate())
                    {
                        updater.Update();
                    }
                }
            }
        });
    }

    class InfoDocUpdater
    {
        private string name;
        private string url;
        private string serverHash;
        private string encryptedName;

        public InfoDocUpdater(string name, string serverHash, string url)
        {
            this.name = name;
            // The current UnityEngine.Time.time is added as a query value, so the request URL
            // changes over time; for example, at time 12.5 it ends in "?time=12.5".
            this.url = url+"?time="+UnityEngine.Time.time;
            this.serverHash = serverHash;
            // This MD5 of the name is the key for both the PlayerPrefs hash entry and the local
            // file name.
            this.encryptedName = GHEncryption.Md5Sum(name);
        }

        public bool NeedsUpdate()
        {
            var clientHash = UnityEngine.PlayerPrefs.GetString(encryptedName);

            // The result comes from hashing the document's current text from InfoDocs.LoadAsText
            // and comparing it with the server hash. Any difference counts as needing an update.
            clientHash = GHEncryption.Md5Sum(InfoDocs.LoadAsText(name));
    
            return clientHash != serverHash;
        }

        public void Update()
        {
            new BestHTTP.HTTPRequest(new Uri(url), (origRequest, response) =>
            {
                // A null or failed response leaves both the local file and the stored hash as they
                // were.
                if (response != null && response.IsSuccess)
                {
                    var localPath = string.Format(infoDocPathFormat, encryptedName);
                    var encryptedJson = GHEncryption.SimpleEncrypt(response.DataAsText);
                    // FileMode.Create replaces any earlier copy of the document completely.
                    using (var fs = System.IO.File.Open(localPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    using (var sw = new System.IO.StreamWriter(fs))
                    {
                        sw.Write(encryptedJson);
                        sw.Flush();
                    }

                    // OnUpdated runs only after the file is flushed and closed, so listeners named
                    // by the delegate see the new content.
                    OnUpdated();
                }
            }).Send();
        }

        void OnUpdated()
        {
            UnityEngine.PlayerPrefs.SetString(encryptedName, this.serverHash);
            UnityEngine.PlayerPrefs.Save();

            if (GameModel.isTestMode)
            {
                Singleton<NotificationModel>.instance.ShowNotification(string.Format("{0} info file downloaded", name), 5);
                UnityEngine.Debug.Log(string.Format("{0} info file downloaded", name));
            }

            if (Singleton<GameController>.instance.InfoDocUpdatedDelegate != null)
            {
                Singleton<GameController>.instance.InfoDocUpdatedDelegate(name);
            }
        }


    }
}
