/*
 * Builds the URLs for the backend, the website and the image host from a lazily created singleton
 * whose constructor picks the server. serverDev chooses both the server base held in serverURL and
 * the scheme. serverURL is stored without a scheme, and each endpoint method prepends http: or
 * https:.
 */
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;


public class NetworkModel {

    private static NetworkModel instance;
    /// <summary>
    /// The instance is created on first access, and all callers share it and its server choice.
    /// </summary>
    public static NetworkModel Instance {
        get => instance ?? (instance = new NetworkModel());
    }
    
    private string serverURL = "//api.server.example/";
    private bool serverDev;

    private NetworkModel () {
        setupEndpoints();
    }

    public void selectServer (bool dev) {
        if (dev) {
            serverURL = "//dev.server.example/";
        } else {
            serverURL = "//api.server.example/";
        }
    }
    
    public string getWebsite (string endpoint = "") {
        return "http://www.website.example/" + endpoint;
    }

    /// <summary>
    /// Joins the scheme, serverURL, the v1/ prefix and the action. getRawEndpoint below does the
    /// same without v1/.
    /// </summary>
    public string getEndpoint (string action, bool https = false) {
        if (serverDev) {
            return "http:" + serverURL + "v1/" + action;
        } else {
            return "https:" + serverURL + "v1/" + action;
        }
    }

    public string getRawEndpoint (string action, bool https = false) {
        if (serverDev) {
            return "http:" + serverURL + action;
        } else {
            return "https:" + serverURL + action;
        }
    }

    public string getImgEndpoint (string img) {
        return "http://images.cdn.example/" + img;
    }

    public string getProfileEndpoint (string url) {
        return "http://images.cdn.example/" + url;
    }

    public void setupEndpoints () {
        serverDev = false;
        if (Debug.isDebugBuild) {
            serverDev = true;
        }

        selectServer(serverDev);
    }

    /// <summary>
    /// Flips serverDev and reselects the server, so serverURL and the scheme chosen by the endpoint
    /// methods stay in step.
    /// </summary>
    public void toggleServerMode () {
        serverDev = !serverDev;
        selectServer(serverDev);
    }
}
