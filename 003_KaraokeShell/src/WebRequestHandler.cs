/*
 * Answers each HTTP request from the karaoke web remote. ProcessRequest works out an action from
 * the URL and looks up the caller as a participant by IP address. It may then replace that action
 * with a gate such as BANNED, REMOTEREACHED, MAINTENANCEMODE or a redirect to the vote page. The
 * action either fills a MediaLibrary with navigation, config and entity nodes and renders it
 * through SendTemplatePage (XML export plus an XSLT template), or changes queue, participant or
 * config state and redirects with ReDirect; unrecognised actions fall back to serving files from
 * disk. A participant's notificationMessage carries a one-time message from a redirect into the
 * next page.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Drawing.Imaging;
using System.Xml.Xsl;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
namespace KaraokeShell
{
    /// <summary>
    /// Keeps the state of one request in instance fields. ProcessRequest must fill them before the
    /// helpers below run, because those helpers read request, response, participant, mediaLibrary
    /// and ipAddress instead of taking them as arguments.
    /// </summary>
    public class WebRequestHandler
    {
        /// <summary>
        /// The remote IP as text. It keys the participant lookup, names the temporary render files
        /// and prefixes uploaded picture names.
        /// </summary>
        string ipAddress = "";
        /// <summary>
        /// Name of the template folder in use. ProcessRequest fills it from the query, then the
        /// cookie, then the config default. SendTemplatePage falls back to the config folder when
        /// this name would leave the base folder.
        /// </summary>
        string userTemplate = "";
        /// <summary>
        /// Value of the "return" parameter. When it is set, ReDirect uses it as the action to send
        /// the browser to instead of its own default, so ?action=next&amp;return=home redirects to
        /// ?action=home.
        /// </summary>
        string returnURL = "";

        /// <summary>
        /// Built fresh on every non-resource request for the chosen library. The switch adds nodes
        /// to it and SendTemplatePage exports it.
        /// </summary>
        public MediaLibrary mediaLibrary;
        /// <summary>
        /// The caller, looked up by IP address. It is null when the lookup gives none, and that
        /// turns the action into REMOTEREACHED.
        /// </summary>
        public Participant participant;

        /// <summary>
        /// Selects which component writes the XML that SendTemplatePage transforms; entity is the
        /// default.
        /// </summary>
        public enum TemplateType { entity = 0, queue = 1, participant = 2, admin = 3, library = 4 }

        HttpListenerRequest request;
        HttpListenerResponse response;

        static bool isStopping = false;

        /// <summary>
        /// Query parameters parsed in ProcessRequest: key, value, lib, id, score and start. They
        /// are assigned only for non-resource actions, the numeric ones go through
        /// Converter.ConvertToInt, and start is clamped so it is never negative.
        /// </summary>
        string keyWord = string.Empty;
        string value = string.Empty;
        int libraryKey = 0;
        int id = 0;
        int score = 0;
        int startPos = 0;

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Returns false when the request ended in a redirect (ReDirect's result) and true
        /// otherwise. The response is closed in the finally block on both paths, and any exception
        /// is logged rather than thrown.
        /// </summary>
        public bool ProcessRequest(HttpListenerContext context)
        {
            request = context.Request;
            response = context.Response;

            // Default template folder. For non-resource actions it is replaced below by the query
            // or cookie value.
            userTemplate = App.config.templateFolder;
            ipAddress = request.RemoteEndPoint.Address.ToString();

            try
            {
                if (App.config.logHtmlRequest)
                {
                    // Masks the password before logging: "/?action=adminlogin&admin=a&pass=xyz" is
                    // logged as "/?action=adminlogin&admin=a&pass=***". The captured group keeps
                    // the "?" or "&" and "pass=".
                    string logUrl = Regex.Replace(request.RawUrl, "([?&]pass=)[^&]*", "$1***", RegexOptions.IgnoreCase);
                    App.WriteLog(string.Format("Request Info\r\nRemote Address : {0}\r\nMethod:{1}\r\nURL:{2}\r\nHeaders:{3}",
                        request.RemoteEndPoint.ToString(), request.HttpMethod, logUrl, request.Headers.ToString()));
                }
                response.ContentType = "text/html";

                byte[] b = null;

                // Body sent when no case assigns b, for instance PAGE or WEB with a missing file,
                // or a resource that gets a 404.
                string msgStr = string.Format("<HTML><BODY> Invalid request</BODY></HTML>");
                b = System.Text.Encoding.UTF8.GetBytes(msgStr);
                
                // May be null. The checks below treat a null participant as having reached the
                // remote limit.
                participant = App.participants.GetParticipant(ipAddress);

                // The raw URL minus its leading slashes is parsed as a query string. So
                // "/?action=folder&id=7&start=20" yields action "folder", id 7 and start 20, with
                // values URL-decoded as UTF-8.
                NameValueCollection col = HttpUtility.ParseQueryString(request.RawUrl.TrimStart('/'), System.Text.Encoding.UTF8);
                
                string action = "RESOURCE";
                
                string resourceURL = "";
                // Paths whose first three characters after the slash are "web" in any case, such
                // as "/Web/css/site.css", are static files under the environment folder; LocalPath
                // excludes the query. The length test keeps Substring(1, 3) in range, since "/web"
                // has length 4.
                if (request.Url.LocalPath.Length > 3 && request.Url.LocalPath.Substring(1, 3).ToUpper() == "WEB")
                {
                    action = "WEB";
                    resourceURL = request.Url.LocalPath;
                }
                else if (request.RawUrl.TrimStart('/').IsEmpty())
                {
                    action = "HOME";
                }
                else
                {
                    action = col.Get("action");
                    if (string.IsNullOrEmpty(action))
                    {
                        action = "RESOURCE";
                    }
                }

                // Everything below runs for every action except plain resources, so WEB requests
                // also pass through the participant, remote-limit and maintenance checks.
                if (action != "RESOURCE")
                {
                    // A lib of 0, or no lib at all, falls back to the library the participant last
                    // used. The chosen key is stored back on the participant below.
                    libraryKey = Converter.ConvertToInt(col.Get("lib"));
                    returnURL = col.Get("return");

                    id = Converter.ConvertToInt(col.Get("id"));
                    score = Converter.ConvertToInt(col.Get("score"));
                    keyWord = col.Get("key");
                    value = col.Get("value");
                    startPos = Converter.ConvertToInt(col.Get("start"));
                    // A negative start such as start=-25 is clamped to 0, the first page, so the
                    // paging arithmetic and the first-page checks stay consistent.
                    if(startPos < 0)
                    {
                        startPos = 0;
                    }
                    // A template named in the query is remembered in a cookie, so later requests
                    // without ?template= keep it. Otherwise the cookie is used, and failing that
                    // the config default.
                    userTemplate = col.Get("template");
                    if (!string.IsNullOrWhiteSpace(userTemplate))
                    {
                        response.SetCookie(new Cookie("template", userTemplate));
                    }
                    else
                    {
                        Cookie ck = request.Cookies["template"];
                        if (ck == null || string.IsNullOrWhiteSpace(ck.Value))
                        {
                            userTemplate = App.config.templateFolder;
                        }
                        else
                        {
                            userTemplate = ck.Value;
                        }

                    }
                    if (libraryKey == 0 && participant != null)
                    {
                        libraryKey = participant.libraryKey;
                    }

                    // The MediaLibrary built here carries QueueSize and LibraryKey config nodes
                    // into every rendered page.
                    LibraryVM library = App.libraries.GetLibrary(libraryKey);

                    this.mediaLibrary = new MediaLibrary(true, library);
                    this.mediaLibrary.AddConfigNode("QueueSize", App.config.queueSize.ToString());
                    this.mediaLibrary.AddConfigNode("LibraryKey", libraryKey.ToString());
                    // A pending message, such as one set by ReDirect on the previous request, is
                    // shown on this page and then cleared so it appears only once.
                    if (participant != null && !participant.notificationMessage.IsEmpty())
                    {
                        this.mediaLibrary.AddMessageNode(participant.notificationMessage);
                        participant.notificationMessage = string.Empty;
                    }
                    // Records the caller's library, last access time and user agent on each
                    // non-resource request, then clears the navigation nodes before a case adds
                    // its own.
                    if (participant != null)
                    {
                        participant.libraryKey = libraryKey;
                        participant.lastAccess = DateTime.Now;
                        participant.deviceInfo = request.UserAgent;
                        mediaLibrary.participant = participant;

                        mediaLibrary.ClearNavigationNode();

                        // BANNED replaces the requested action, but for non-admins it is itself
                        // replaced by MAINTENANCEMODE below.
                        if (participant.isBanned)
                        {
                            action = "BANNED";
                        }
                        // While a vote is open, a non-admin who may vote and has not yet voted is
                        // redirected to the vote page on any request whose action parameter lacks
                        // "VOTE". Requests with no action parameter, such as the bare home URL,
                        // are not redirected. This return happens before the switch, ahead of any
                        // action chosen above.
                        if (QueueHandler.isVoting && !participant.isAdmin
                            && participant.isVoteAllowed && !participant.isVoted)
                        {
                            string requestedAction = col.Get("action");

                            if (!string.IsNullOrWhiteSpace(requestedAction))
                            {
                                requestedAction = requestedAction.ToUpper();
                                if (requestedAction.IndexOf("VOTE") < 0)
                                {
                                    return ReDirect("vote");
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no participant for this IP, the request only gets the remote-limit
                        // message.
                        action = "REMOTEREACHED";
                    }
                    // For anyone who is not an admin, maintenance mode overrides every other
                    // action, including BANNED and REMOTEREACHED.
                    if (App.config.MaintenanceMode && (participant == null || !participant.isAdmin))
                    {
                        action = "MAINTENANCEMODE";
                    }
                }

                // Upper-casing makes the action parameter case-insensitive, so ?action=folder and
                // ?action=FOLDER reach the same case.
                action = action.ToUpper();
                bool isResource = false;
                switch (action)
                {
                    #region  Entity List Info

                    // The four list pages share one shape. Each loads a list into mediaLibrary,
                    // labels it with a localised ParentFolder node, and renders its configured
                    // template with the entity exporter.
                    case "TOP":
                        mediaLibrary.LoadTopPlayed();
                        mediaLibrary.AddNavigationNode("ParentFolder", App.GetResource("LIBRARYTREE_TOPPLAYED"));
                        b = SendTemplatePage(ipAddress, App.config.templateTopPage, TemplateType.entity);

                        break;
                    case "RECENT":
                        mediaLibrary.LoadRecentlyPlayed();
                        mediaLibrary.AddNavigationNode("ParentFolder", App.GetResource("LIBRARYTREE_RECENTPLAYED"));
                        b = SendTemplatePage(ipAddress, App.config.templateRecentPage, TemplateType.entity);

                        break;
                    case "NEW":

                        mediaLibrary.LoadNewlyAdded();
                        mediaLibrary.AddNavigationNode("ParentFolder", App.GetResource("LIBRARYTREE_NEWADDED"));
                        b = SendTemplatePage(ipAddress, App.config.templateNewPage, TemplateType.entity);

                        break;
                    case "FAVORITE":
                        mediaLibrary.LoadFavorities();
                        mediaLibrary.AddNavigationNode("ParentFolder", App.GetResource("LIBRARYTREE_FAVORITIES"));
                        b = SendTemplatePage(ipAddress, App.config.templateFavoritiesPage, TemplateType.entity);

                        break;
                    // Rendered with the library exporter, which receives mediaLibrary so its
                    // config nodes reach the home page.
                    case "HOME":
                        mediaLibrary.AddConfigNode();
                        b = SendTemplatePage(ipAddress, App.config.templateHomePage, TemplateType.library);

                        break;
                    // Shows one page of a folder: the entity path and parent link for id, then up
                    // to selectLimit entries from startPos.
                    case "FOLDER":

                        var viewAs = col.Get("viewas");
                        // Choosing a view mode stores it upper-cased on the participant and sets
                        // prevFolderKey to -1 before LoadFolder runs.
                        if (!string.IsNullOrWhiteSpace(viewAs))
                        {
                            participant.prevFolderKey = -1;
                            participant.viewAs = viewAs.ToUpper();
                        }
                        mediaLibrary.AddParticipantNode(participant);
                        mediaLibrary.AddNavigationNode("ParentKey", id.ToString());
                        mediaLibrary.AddNavigationEntityPath(id);
                        mediaLibrary.AddNavigationParentNode(id);
                        mediaLibrary.LoadFolder(id, startPos, App.config.selectLimit);
                        // prevFolderCount is read after LoadFolder. With selectLimit 50 and a
                        // count of 120, start 0 gives StartPos 1, StopPos 50 and a NextPage link
                        // at start=50. Start 50 gives StopPos 100, PrevPage start=0 and NextPage
                        // start=100. Start 100 gives StopPos 120 and no NextPage, because 120 <
                        // 150. When selectLimit exceeds the count, such as 50 against 30, StopPos
                        // is 30.
                        if (participant.prevFolderCount > 0)
                        {
                            this.mediaLibrary.AddNavigationNode("StartPos", string.Format("{0}", Math.Max(startPos,1)));
                            this.mediaLibrary.AddNavigationNode("StopPos", string.Format("{0}", App.config.selectLimit > participant.prevFolderCount ? participant.prevFolderCount : Math.Min(startPos + App.config.selectLimit, participant.prevFolderCount)));

                            this.mediaLibrary.AddNavigationNode("TotalEntities", string.Format("{0}", participant.prevFolderCount));
                        }

                        // Paging links keep the library key, so the next page reads the same
                        // library.
                        if (startPos > 0)
                        {
                            mediaLibrary.AddNavigationNode("PrevPage", string.Format("?action=folder&id={0}&start={1}&lib={2}", id, (startPos - App.config.selectLimit), libraryKey));
                        }
                        if (participant.prevFolderCount >= (startPos + App.config.selectLimit))
                        {
                            mediaLibrary.AddNavigationNode("NextPage", string.Format("?action=folder&id={0}&start={1}&lib={2}", id, (startPos + App.config.selectLimit), libraryKey));
                        }

                        b = SendTemplatePage(ipAddress, App.config.templateFolderPage, TemplateType.entity);
                        break;

                    // Also the landing case for ENTITYEDIT after saving, and for PLAY when the
                    // queue is full or the participant's name and picture are missing. A message
                    // node added by those cases therefore shows here.
                    case "ENTITY":
                        mediaLibrary.AddConfigNode();

                        mediaLibrary.AddNavigationEntityPath(id);
                        mediaLibrary.AddNavigationParentNode(id, false);

                        mediaLibrary.AddParticipantNode(participant);

                        mediaLibrary.LoadEntity(id);

                        b = SendTemplatePage(ipAddress, App.config.templateEntityPage, TemplateType.entity);

                        break;

                    #endregion

                    #region Voting
                    case "VOTE":

                        // With nothing queued there is nothing to vote on, so voting is switched
                        // off and the caller goes home.
                        if (App.queueHandler.entitiesQueue.Count < 1)
                        {
                            QueueHandler.isVoting = false;

                            return ReDirect("home");
                        }

                        // The song voted on is read from the library it was queued from, keeping the page's config nodes
                        mediaLibrary = new MediaLibrary(true, App.libraries.GetLibrary(App.queueHandler.entitiesQueue[0].libraryKey)) { configNodes = mediaLibrary.configNodes };
                        mediaLibrary.AddConfigNode();
                        mediaLibrary.AddParticipantNode(participant);

                        mediaLibrary.LoadEntity(App.queueHandler.entitiesQueue[0].entityKey);

                        b = SendTemplatePage(ipAddress, App.config.templateVotePage, TemplateType.entity);
                        break;
                    // Admin-only. Sets whether participant id may vote: value=1 allows it, and any
                    // other value refuses it.
                    case "VOTESTATE":
                        if (!participant.isAdmin)
                        {
                            return ReDirect("home");
                        }
                        App.participants.VoteAllowedState(id, value == "1");
                        ReDirect("participants");
                        break;
                    // The voter is marked as voted before the score is passed on, so the vote-page
                    // redirect above stops for this participant. The thank-you text reaches the
                    // home page through notificationMessage.
                    case "VOTESCORE":
                        participant.isVoted = true;
                        QueueHandler.VoteAction(action, score, participant);
                        return ReDirect("home", "", "Thank you for Voting!");

                    // A second VOTESTART while voting is open only redirects. A first one also
                    // sets App.isManuallyStopped and opens the vote window.
                    case "VOTESTART":
                        if (!participant.isAdmin)
                        {
                            return ReDirect("home");
                        }
                        if (!QueueHandler.isVoting)
                        {
                            QueueHandler.isVoting = true;
                            App.isManuallyStopped = true;
                            QueueHandler.ShowVoteWindow();
                        }
                        ReDirect("adminpage");

                        break;

                    // Admin-only. Passes the given score to VoteAction with the VOTEOVERRIDE
                    // action name.
                    case "VOTEOVERRIDE":
                        if (!participant.isAdmin)
                        {
                            return ReDirect("home");
                        }
                        QueueHandler.VoteAction(action, score);
                        ReDirect("adminpage");

                        break;

                    case "VOTESTOP":
                        if (!participant.isAdmin)
                        {
                            return ReDirect("home");
                        }
                        QueueHandler.VoteAction(action);
                        ReDirect("adminpage");

                        break;
                    case "VOTECANCEL":
                        if (!participant.isAdmin)
                        {
                            return ReDirect("home");
                        }
                        QueueHandler.VoteAction(action);
                        ReDirect("adminpage");

                        break;
                    #endregion

                    #region Entity Edit
                    // Admin-only update of entity id from the edit form: name, artist (stored in
                    // Description), comment and excluded flag. Text values pass through
                    // EscapeSQLData, and SongExcluded is written as the integer ConvertToInt gives
                    // for it. The page is then re-rendered through ENTITY; an id of 0 or below
                    // goes home.
                    case "ENTITYEDIT":
                        if (!participant.isAdmin)
                        {
                            return ReDirect("admin");
                        }

                        if (id > 0)
                        {
                            string xName = col.Get("SongName");
                            string xArtist = col.Get("ArtistName");
                            string xComment = col.Get("SongComment");
                            string xExcluded = col.Get("SongExcluded");

                            // FormatWith fills {0} with the entity key, {1} to {3} with the
                            // escaped texts inside quotes, and {4} unquoted because it is numeric.
                            string sql = "UPDATE Entity SET Name='{1}', Description='{2}', Comment='{3}', Excluded={4} WHERE EntityKey = {0}".FormatWith(id,
                                            mediaLibrary.EscapeSQLData(xName),
                                            mediaLibrary.EscapeSQLData(xArtist),
                                            mediaLibrary.EscapeSQLData(xComment),
                                            Converter.ConvertToInt(xExcluded));

                            mediaLibrary.Library.mediaLibrary.ExecuteData(sql);

                            goto case "ENTITY";
                        }
                        else
                        {
                            return ReDirect("home");

                        }
                    #endregion

                    #region Search
                    // Without a keyword, the search form itself is rendered from powersearch.html
                    // with the entity exporter.
                    case "POWERSEARCH":
                        if (keyWord.IsEmpty())
                        {
                            b = SendTemplatePage(ipAddress, "powersearch.html");
                            break;
                        }
                        string searchIn = col.Get("searchin");
                        string subFolderOnly = col.Get("subFolderOnly");

                        // A request without a start parameter is a new search, so the remembered
                        // keyword is cleared. Paging links carry start, so moving between pages
                        // leaves it in place.
                        if(col.Get("start").IsEmpty())
                        {
                            participant.prevSearchKeyword = string.Empty;
                        }
                        mediaLibrary.PowerSearch(keyWord, searchIn, startPos, App.config.searchLimit);

                        // The keyword is URL-encoded in the paging link so spaces or "&" do not
                        // split the query; "rock & roll" becomes "rock+%26+roll".
                        b = BuildSearchResult(keyWord, string.Format("?action=powersearch&key={0}&searchin={1}", HttpUtility.UrlEncode(keyWord), searchIn), startPos);

                        break;
                    case "SEARCH":

                        // An empty search shows the home page instead of an empty result list.
                        if (keyWord.IsEmpty())
                        {
                            goto case "HOME";
                        }

                        if (col.Get("start").IsEmpty())
                        {
                            participant.prevSearchKeyword = string.Empty;
                        }

                        mediaLibrary.SearchEntity(keyWord, startPos, App.config.searchLimit);
                        b = BuildSearchResult(keyWord, string.Format("?action=search&key={0}&lib={1}", HttpUtility.UrlEncode(keyWord), libraryKey), startPos);
                        

                        break;
                    #endregion

                    #region "User Settings"
                    // Reads the participant afresh by IP rather than using the field, then renders
                    // the settings form.
                    case "USERSETTINGS":
                        mediaLibrary.AddParticipantNode(App.participants.GetParticipant(ipAddress));

                        b = SendTemplatePage(ipAddress, "usersettings.html");

                        break;

                    // Applies the posted multipart form to the caller's participant record, then
                    // shows the home page.
                    case "SETUSERSETTINGS":
                        ParsePostData();

                        goto case "HOME";

                    #endregion

                    #region Admin
                    case "ADMINPAGE":
                        if (!participant.isAdmin)
                        {
                            return ReDirect("admin");
                        }

                        b = SendTemplatePage(ipAddress, "adminpage.html", TemplateType.admin);

                        break;
                    // Saving (edit=yes) hands the whole query collection to WebConfigEdit. It then
                    // redirects to the same page without edit=yes, so the form is shown again.
                    case "CONFIGEDIT":
                        if (!participant.isAdmin)
                        {
                            return ReDirect("admin");
                        }

                        if (col.Get("edit") == "yes")
                        {
                            App.config.WebConfigEdit(col);
                            return ReDirect("CONFIGEDIT");

                        }
                        this.mediaLibrary.AddParticipantNode(App.participants.GetParticipant(ipAddress));

                        b = SendTemplatePage(ipAddress, "adminconfigedit.html", TemplateType.admin);

                        break;
                    case "MASTERREMOTE":
                        // Compares the entered code with the configured MasterRemote value. Case
                        // and surrounding spaces on the entered code are ignored, and an empty
                        // code never matches. A match lets this participant move queue entries in
                        // QUEUEUP and QUEUEDOWN.
                        string code = col.Get("remotecode").Trim().ToUpper();
                        if (!code.IsEmpty() && code == App.config.GetConfig("/Configuration/Common/MasterRemote", "").ToUpper())
                        {
                            participant.isMasterRemote = true;

                            return ReDirect("QUEUE");
                        }
                        return ReDirect("HOME", "", "Invalid Code");

                    // Admin-only library status editing. Changes are saved through StatusChange on
                    // edit=yes, then the browser is redirected back to the list.
                    case "LIBRARYSELECT":
                        if (!participant.isAdmin)
                        {
                            return ReDirect("admin");
                        }
                        if (col.Get("edit") == "yes")
                        {
                            App.libraries.StatusChange(col);
                            return ReDirect("LIBRARYSELECT");

                        }

                        b = SendTemplatePage(ipAddress, "adminlibraryselect.html", TemplateType.library);

                        break;

                    case "ADMINHOME":
                        if (!participant.isAdmin)
                        {
                            return ReDirect("admin");
                        }

                        b = SendTemplatePage(ipAddress, "adminhome.html", TemplateType.admin);

                        break;

                    case "ADMINLOGIN":
                        // Credentials are compared without regard to case against the configured
                        // AdminName and AdminPass. An empty name or password shows the login form
                        // without counting as a try.
                        if (!IsCheck.AdminRemoteAllowed())
                        {
                            return ReDirect("home", "", "Admin access not allowed!");
                        }

                        string username = col.Get("admin");
                        string userpass = col.Get("pass");

                        if (username.IsEmpty() || userpass.IsEmpty())
                        {
                            b = SendTemplatePage(ipAddress, "adminlogin.html");
                            break;
                        }

                        string cAdmin = App.config.GetConfig("//Common/AdminName", "");
                        string cPass = App.config.GetConfig("//Common/AdminPass", "");
                        if (username.ToUpper() == cAdmin.ToUpper() && userpass.ToUpper() == cPass.ToUpper())
                        {
                            App.participants.SetAdmin(participant);

                            return ReDirect("adminhome", "", "Welcome Admin!");
                        }
                        // Each failed login counts toward the AdminLoginTry limit, with "10"
                        // passed to GetConfig as the default. The count must exceed the limit, so
                        // with 10 the eleventh failure bans the participant and shows the banned
                        // page at once.
                        participant.adminLoginTry++;
                        if (participant.adminLoginTry > Converter.To<int>(App.config.GetConfig("//Configuration/Common/AdminLoginTry", "10")))
                        {
                            participant.statusMsg = "Tried login as Admin";
                            participant.isBanned = true;

                            goto case "BANNED";
                        }
                        b = SendTemplatePage(ipAddress, "adminlogin.html");

                        break;

                    case "ADMINLOGOUT":

                        if (!participant.isAdmin)
                        {
                            return ReDirect("home");
                        }

                        participant.isAdmin = false;

                        ReDirect("home");

                        break;

                    // Logged-in admins go to the admin home page; everyone else gets the login
                    // form.
                    case "ADMIN":
                        if (participant.isAdmin)
                        {
                            goto case "ADMINHOME";
                        }
                        else
                        {
                            b = SendTemplatePage(ipAddress, "adminlogin.html");


                        }
                        break;
                    // Serves the file named by the key parameter, resolved by GetFilePath, as raw
                    // bytes. A name that leaves the base folder, or a missing file, leaves the
                    // "Invalid request" body.
                    case "PAGE":

                        if (LeavesBaseFolder(keyWord))
                        {
                            break;
                        }

                        string filePath = App.config.GetFilePath(keyWord);

                        if (!File.Exists(filePath))
                        {
                            break;
                        }

                        b = File.ReadAllBytes(filePath);

                        break;
                    // LeavesBaseFolder checks the URL form first. Then "/web/css/site.css" becomes
                    // "web\css\site.css" and finally a path under envPath.
                    case "WEB":
                        if (LeavesBaseFolder(resourceURL))
                        {
                            break;
                        }
                        resourceURL = resourceURL.Replace('/', '\\');
                        resourceURL = resourceURL.TrimStart('\\');
                        resourceURL = Path.Combine(App.config.envPath,resourceURL);

                        if (!File.Exists(resourceURL))
                        {
                            break;
                        }

                        b = File.ReadAllBytes(resourceURL);

                        break;

                    #endregion

                    #region "Queue Actions"
                    // When the AdminOnlyControl setting is on, only admins may stop or skip;
                    // otherwise anyone can. Both set App.isManuallyStopped and redirect to return=
                    // if given, else to the queue page.
                    case "STOP":
                        if (App.config.GetConfigBool("/Configuration/Queue/AdminOnlyControl") && !participant.isAdmin)
                        {
                            return ReDirect("queue");
                        }
                        else
                        {
                            App.isManuallyStopped = true;
                            App.queueHandler.StopQueue();
                            return ReDirect("queue", returnURL);
                        }

                    case "NEXT":
                        if (App.config.GetConfigBool("/Configuration/Queue/AdminOnlyControl") && !participant.isAdmin)
                        {
                            return ReDirect("queue");
                        }
                        else
                        {
                            App.isManuallyStopped = true;
                            App.queueHandler.PlayNext();

                            return ReDirect("queue", returnURL);
                        }

                    // For admins this closes the announcement window, passing true. Everyone else
                    // is simply sent to the queue page.
                    case "MEDIASTART":
                        if (participant.isAdmin)
                        {
                            App.queueHandler.CloseAnnounceWindow(true);
                            return ReDirect("ADMINPAGE");
                        }
                        else
                        {
                            return ReDirect("QUEUE");

                        }


                    case "PLAY":

                        // When name or picture requests are enabled, the posted form is parsed
                        // first. A name and picture sent with the play request are therefore saved
                        // before IsInfoProvided is checked.
                        if (IsCheck.NameRequestAllowed() || IsCheck.PictureRequestAllowed())
                        {
                            ParsePostData();

                            if (!participant.IsInfoProvided())
                            {
                                mediaLibrary.AddMessageNode(App.GetResource("Enter your Name and Picture!"));

                                goto case "ENTITY";
                            }
                        }

                        if (App.queueHandler.AddQueue(libraryKey, id, ipAddress))
                        {
                            // An admin can add extra copies with count. For example, count=3 adds
                            // the entry once and then three more times, four in all if every call
                            // is accepted.
                            if (participant.isAdmin)
                            {
                                int xCount = Converter.ConvertToInt(col.Get("count"));
                                while (xCount > 0)
                                {
                                    App.queueHandler.AddQueue(libraryKey, id, ipAddress);
                                    xCount--;
                                }
                            }
                            return ReDirect("QUEUE");
                        }
                        else
                        {
                            // A full queue (AddQueue returning false) shows the entity page with
                            // the queue-full message.
                            mediaLibrary.AddConfigNode("Message", App.GetResource("MESSAGE_QUEUE_FULL"));
                            goto case "ENTITY";
                        }

                    case "QUEUE":

                        // Adds the caller's IP and the AdminOnlyControl setting ("0" when unset)
                        // as config nodes for the queue template.
                        mediaLibrary.AddParticipantNode(App.participants.GetParticipant(ipAddress));
                        mediaLibrary.AddConfigNode("IPAddress", ipAddress);
                        mediaLibrary.AddConfigNode("AdminOnlyControl", App.config.GetConfig("/Configuration/Queue/AdminOnlyControl", "0"));

                        b = SendTemplatePage(ipAddress, App.config.templateQueuePage, TemplateType.queue);

                        break;

                    case "QUEUECLEAR":

                        if (participant.isAdmin)
                        {
                            App.queueHandler.ClearQueue();
                            return ReDirect("ADMINPAGE");
                        }
                        else
                        {
                            return ReDirect("QUEUE");

                        }

                    // Any participant may ask to remove entry id, and the requesting participant
                    // is passed along to RemoveQueue. The browser is then sent back to the queue
                    // page.
                    case "QUEUEDEL":
                        if (id > 0)
                        {
                            App.queueHandler.RemoveQueue(id, participant);
                        }
                        return ReDirect("QUEUE");

                    case "QUEUEUP":
                        // Reordering is limited to admins and master remotes; anyone else sees the
                        // queue unchanged.
                        if (id > 0 && (participant.isAdmin || participant.isMasterRemote))
                        {
                            App.queueHandler.QueueUp(id);
                        }
                        goto case "QUEUE";

                    case "QUEUEDOWN":
                        if (id > 0 && (participant.isAdmin || participant.isMasterRemote))
                        {
                            App.queueHandler.QueueDown(id);
                        }
                        goto case "QUEUE";

                    case "QUEUEBAN":
                        if (id > 0 && participant.isAdmin)
                        {
                            participant.statusMsg = "Banned from queue";
                            App.queueHandler.QueueBan(id, participant);
                        }
                        goto case "QUEUE";

                    // BAN and UNBAN change participant id's banned state for admins, passing the
                    // acting admin along. Non-admins, or an id of 0, end up on the home page.
                    case "BAN":
                        if (id > 0 && participant.isAdmin)
                        {
                            App.participants.BanState(id, participant, true);
                            return ReDirect("participants");
                        }
                        else
                        {
                            return ReDirect("home");
                        }

                    case "UNBAN":
                        if (id > 0 && participant.isAdmin)
                        {
                            App.participants.BanState(id, participant, false);

                            return ReDirect("participants");
                        }
                        goto case "HOME";

                    // Admin-only actions that reset participant id's name or picture, then return
                    // to the participant list.
                    case "INVALIDATENAME":
                        if (id > 0 && participant.isAdmin)
                        {
                            App.participants.InvalidateName(id);

                            return ReDirect("participants");
                        }
                        goto case "HOME";

                    case "INVALIDATEPICTURE":
                        if (id > 0 && participant.isAdmin)
                        {
                            App.participants.InvalidatePicture(id);

                            return ReDirect("participants");
                        }
                        goto case "HOME";
                    // Reached directly, or from ADMINLOGIN once the try limit is passed.
                    case "BANNED":
                        mediaLibrary.AddMessageNode("You are Banned!");
                        b = SendTemplatePage(ipAddress, "message.html");
                        break;
                    // Both spellings show the participant list to admins through the participant
                    // exporter.
                    case "PARTICIPANT":
                    case "PARTICIPANTS":
                        if (participant.isAdmin)
                        {
                            b = SendTemplatePage(ipAddress, "adminparticipants.html", TemplateType.participant);
                        }
                        else
                        {
                            ReDirect("home");

                        }
                        break;
                    // Admin-only. Starts a new instance of the program with "-restart", then ends
                    // this process, so no response body is written.
                    case "RESTART":
                        if (!participant.isAdmin)
                        {
                            goto case "HOME";
                        }
                        Process.Start(App.config.exeFilePath, "-restart");
                        Environment.Exit(0);
                        break;
                    case "REMOTEREACHED":
                        // The message shows the configured remote count to callers that have no
                        // participant entry.
                        mediaLibrary.AddMessageNode(string.Format("You are only allowed to use {0} remotes!", App.config.remoteCount));

                        b = SendTemplatePage(ipAddress, "message.html");
                        break;
                    case "MAINTENANCEMODE":
                        b = SendTemplatePage(ipAddress, "maintenance.html");

                        break;
                    // Toggling maintenance mode is admin-only. While it is on, only admins get
                    // past the check above.
                    case "MAINTENANCEON":
                        if (!participant.isAdmin)
                        {
                            goto case "HOME";
                        }

                        App.config.MaintenanceMode = true;
                        return ReDirect("adminpage");

                    case "MAINTENANCEOFF":
                        if (!participant.isAdmin)
                        {
                            goto case "HOME";
                        }

                        App.config.MaintenanceMode = false;
                        return ReDirect("adminpage");

                    #endregion

                    // Unknown actions, including the default RESOURCE, go to the file-serving
                    // branch below.
                    default:
                        isResource = true;
                        break;
                }

                if (isResource)
                {
                    string url = request.RawUrl;
                    url = url.TrimStart('/');
                    if (string.IsNullOrEmpty(url))
                    {
                        b = this.SendTemplatePage(ipAddress, App.config.templateHomePage);

                    }
                    else
                    {

                        // The raw URL is decoded so a path such as "/Templates/img%20one.png" is
                        // checked and resolved as "/Templates/img one.png".
                        string decodedUrl = System.Net.WebUtility.UrlDecode(request.RawUrl);

                        // Exported pictures are absolute paths, served inside the template, Temp (participant pictures) and library images folders
                        url = LeavesBaseFolder(decodedUrl, App.libraries.Select(l => l.imagesPath).Concat(new[] { App.config.templatePath, App.config.envPathTemp }).ToArray()) ? string.Empty : App.config.GetFilePath(decodedUrl);

                        // An empty url here means the path was refused. That case and a missing
                        // file both give a 404 with the "Invalid request" body.
                        if (!string.IsNullOrEmpty(url) && System.IO.File.Exists(url))
                        {
                            if (App.config.logHtmlRequest)
                            {
                                App.WriteLog(string.Format("Response file sent - {0}", url));
                            }

                            // Files found on disk are marked publicly cacheable for a long period.
                            response.AppendHeader("Cache-Control", "max-age=290304000, public");

                            switch (System.IO.Path.GetExtension(url).ToUpper())
                            {
                                case ".JPG":
                                case ".PNG":
                                case ".GIF":
                                case ".ICO":
                                case ".BMP":
                                    response.ContentType = "image/*";

                                    break;
                                case ".CSS":
                                    response.ContentType = "text/css";

                                    break;
                                case ".JS":
                                    response.ContentType = "text/javascript";

                                    break;
                                case ".HTM":
                                case ".HTML":
                                    response.ContentType = "text/html";

                                    break;
                                case ".PDF":
                                    response.ContentType = "application/pdf";

                                    break;
                                default:
                                    response.ContentType = "*/*";

                                    break;
                            }

                            b = System.IO.File.ReadAllBytes(url);
                        }
                        else
                        {
                            response.StatusCode = 404;

                        }
                    }
                }

                // Every path that reaches here writes b, whether it holds a rendered page, file
                // bytes or the "Invalid request" text.
                response.ContentLength64 = b.Length;
                System.IO.Stream output = response.OutputStream;
                output.Write(b, 0, b.Length);
                output.Close();
            
            }
            catch (Exception ex)
            {
                // Errors are logged with the request URL. Nothing is rethrown, and the finally
                // block still closes the response.
                App.logWriter.LogException(string.Format("HTTP Request process error : {0}", request.Url), ex);
            }
            finally
            {
                // Also runs after the early returns from ReDirect inside the try, so every
                // response is closed.
                this.response.Close();
            }

            return true;

        }

        /// <summary>
        /// Renders through an XSLT template and returns the HTML as UTF-8 bytes; the data comes
        /// from the current mediaLibrary or from the component chosen by template. Render failures
        /// come back as an error page instead of an exception. The ipAddress parameter names the
        /// scratch files.
        /// </summary>
        public byte[] SendTemplatePage(string ipAddress, string templateName, TemplateType template = TemplateType.entity)
        {
            bool gotXML = true;

            ipAddress = ipAddress.Replace('.', '_').Replace(':', '_');
            string tempFileBase = Path.Combine(App.config.envPathTemp, ipAddress);

            string xmlFilePath = tempFileBase + ".xml";
            string xslFilePath = tempFileBase + ".xsl";
            string htmlFilePath = tempFileBase + ".html";

            //Output String
            string msgStr = "<HTML><BODY> Page render error! </BODY> </HTML>";

            try
            {

                // Each exporter writes its XML to xmlFilePath and reports success. The queue,
                // participant and library exporters also receive mediaLibrary.
                switch (template)
                {
                    case TemplateType.queue:
                        gotXML = App.queueHandler.ExportDataToXMLFile(xmlFilePath, mediaLibrary);
                        break;

                    case TemplateType.entity:
                        gotXML = this.mediaLibrary.ExportDataToXMLFile(xmlFilePath);
                        break;
                    case TemplateType.participant:
                        gotXML = App.participants.ExportDataToXMLFile(xmlFilePath, mediaLibrary); ;
                        break;

                    case TemplateType.admin:
                        gotXML = App.config.ExportDataToXMLFile(xmlFilePath);
                        break;

                    case TemplateType.library:
                        gotXML = App.libraries.ExportDataToXMLFile(xmlFilePath, mediaLibrary);
                        break;
                }

                // The template asked for (?template= or the cookie) is used, unless its name leaves the Templates folder
                if (gotXML && App.config.BuildTemplateFile(xslFilePath, templateName, LeavesBaseFolder(userTemplate) ? App.config.templateFolder : userTemplate))
                {
                    // Both the template and the data are loaded from the scratch files just
                    // written.
                    XslCompiledTransform transform = new XslCompiledTransform();
                    transform.Load(xslFilePath);

                    using (var writer = new StringWriter())
                    {
                        transform.Transform(xmlFilePath, null, writer);
                        msgStr = writer.ToString();
                    }

                    // StringWriter reports UTF-16, so the transform's output declaration names
                    // utf-16. It is changed to utf-8 to match the bytes actually sent.
                    msgStr = msgStr.Replace("utf-16", "utf-8");
                    msgStr = msgStr.Replace("UTF-16", "utf-8");

                    // The HTML copy on disk is kept only when keepResultXML is set; otherwise the
                    // finally block deletes it along with the other two files.
                    using (var writer = new StreamWriter(htmlFilePath, false))
                    {
                        writer.Write(msgStr);
                    }

                }
            }
            catch (Exception ex)
            {
                // The exception message is placed in the page returned to the browser, and logged
                // with the template name.
                msgStr = string.Format("<HTML><BODY> Page render error! <br>{0}</BODY> </HTML>", ex.Message);
                App.logWriter.WriteLog(string.Format("Transform template [{0}] failed : {1}\n{2}", templateName, ex.Message, ex.InnerException));
            }
            finally
            {
                // With keepResultXML, the three scratch paths are logged and left on disk for
                // inspection. Otherwise they are deleted whether or not the render worked.
                if (App.config.keepResultXML)
                {
                    App.logWriter.WriteLog(string.Format("Result XML Temp files created : \r\n{0}\r\n{1}\r\n{2}\r\n", xmlFilePath, xslFilePath, htmlFilePath));
                }
                else
                {
                    FileUtils.FileDelete(htmlFilePath);
                    FileUtils.FileDelete(xmlFilePath);
                    FileUtils.FileDelete(xslFilePath);
                }
            }

            // If the export or BuildTemplateFile returned false, this is still the default "Page
            // render error!" text.
            return (System.Text.Encoding.UTF8.GetBytes(msgStr));
        }

        // Refuses "..", drive or scheme (":") and rooted or UNC paths ("/\", "//"); a URL's own leading "/" is
        // fine, and an absolute path to an image inside one of the served folders is let through.
        public static bool LeavesBaseFolder(string path, params string[] servedFolders)
        {
            // Null or empty input counts as staying inside the base folder.
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            // Only the part before "?" is examined, so "/page?x=a:b" is not refused for the ":" in
            // its query.
            int queryPos = path.IndexOf('?');
            string localPart = queryPos >= 0 ? path.Substring(0, queryPos) : path;
            // filePath is the same path with leading slashes removed and slashes turned into
            // backslashes, which is the form compared against the served folders.
            string filePath = localPart.TrimStart('/').Replace('/', '\\');
            // An image extension alone is not enough. "C:\Temp\192_168_1_20.jpg" counts as a
            // served image only when some served folder, such as "C:\Temp", is a prefix followed
            // by a backslash, compared ignoring case. So "C:\Temp2\a.jpg" does not match
            // "C:\Temp".
            bool isServedImage = Regex.IsMatch(filePath, @"\.(jpg|jpeg|png|gif|bmp|ico)$", RegexOptions.IgnoreCase)
                && servedFolders.Any(f => !string.IsNullOrEmpty(f) && filePath.StartsWith(f.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase));
            // For anything else, a ":", a backslash after the leading slashes, or a leading "//"
            // marks a drive, scheme, rooted or network path, and the path is refused.
            if (!isServedImage && (localPart.IndexOf(':') >= 0 || localPart.TrimStart('/').StartsWith("\\") || localPart.StartsWith("//")))
            {
                return true;
            }
            // A segment containing ".." that is nothing but dots once outer spaces are trimmed,
            // such as ".." or "...", is refused even for served images. "a..b.css" passes because
            // it has other characters.
            return localPart.Split('/', '\\').Any(s => s.Contains("..") && s.Trim().Trim('.').Length == 0);
        }

        /// <summary>
        /// "multipart/form-data; boundary=----abc" gives "------abc", the delimiter line that
        /// starts each part. A content type without ";", or without "=" after it, makes the
        /// indexing throw.
        /// </summary>
        private static string GetBoundary(String ctype)
        {
            string prefix = "--";
            string boundaryParam = ctype.Split(';')[1];
            return prefix + boundaryParam.Split('=')[1];
        }

        /// <summary>
        /// Reads a multipart form from the request byte by byte into Fields plus an optional
        /// uploaded picture. It then applies name, sort order, search scope and picture to the
        /// caller's participant, creating one if the IP is unknown. Returns false when an error is
        /// logged during parsing. GetBoundary is called before the try, so a bad content type
        /// reaches ProcessRequest's handler instead.
        /// </summary>
        public bool ParsePostData()
        {
            string Boundary = GetBoundary(request.ContentType);

            System.IO.Stream body = request.InputStream;
            long contentLength = request.ContentLength64;
            bool result = true;
            // Fields holds text values by form field name, and streamSize ends as the number of
            // picture bytes copied. strType goes from 0 to 1 after a filename, then to 2 after
            // that part's Content-Type line, at which point a blank line starts the file data.
            IDictionary<string, string> Fields = new Dictionary<string, string>();
            string key = "";
            string val = "";
            int currByte = 0;
            int bytNo = 0;
            string fileName = "";
            long streamSize = 0;
            int strType = 0;

            try
            {

                // Each byte is appended as a char, which maps bytes 0 to 255 one to one. A line is
                // processed when a line feed arrives, after trimming CR and spaces.
                while ((currByte = body.ReadByte()) != -1)
                {
                    bytNo++;
                    val += (char)currByte;

                    if (currByte == 10) //New Line
                    {
                        val = val.Trim();

                        if (val.IndexOf("Content-Disposition", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            // For Content-Disposition: form-data; name="participant" the key is
                            // "participant", added with an empty value. A second part with the
                            // same name makes Add throw, and the catch turns that into a false
                            // result.
                            Match M = Regex.Match(val, "name=\"(.*)\"", RegexOptions.IgnoreCase);
                            if (M.Success)
                            {
                                key = M.Groups[1].Captures[0].Value;
                                if (!string.IsNullOrWhiteSpace(key))
                                {
                                    Fields.Add(key, "");
                                }
                            }
                            // A non-empty filename sets the temporary target, built from the IP
                            // with a leading "_" and the sent name, and marks that a file part has
                            // begun.
                            M = Regex.Match(val, "filename=\"(.*)\"", RegexOptions.IgnoreCase);
                            if (M.Success)
                            {
                                fileName = M.Groups[1].Captures[0].Value;
                                if (!string.IsNullOrWhiteSpace(fileName))
                                {
                                    fileName = Participants.GetImageFileName("_" + this.ipAddress, fileName);
                                    strType = 1;
                                }
                            }
                        }
                        else if (val.IndexOf("Content-Type", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            if (strType == 1)
                            {
                                strType = 2;
                            }
                        }
                        else if (val.IndexOf(Boundary, StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            // A boundary line ends the current part, so later text lines are not
                            // stored under the previous key.
                            key = "";
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(val))
                            {
                                if (!string.IsNullOrWhiteSpace(key))
                                {
                                    // The line was read as one char per byte, so re-encoding as
                                    // ISO-8859-1 restores the original bytes, and decoding them as
                                    // UTF-8 gives the sent text. For example, "é" arrives as bytes
                                    // C3 A9, is read as "Ã©", and comes back as "é". A later line
                                    // of the same part replaces the earlier value.
                                    Fields[key] = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(val));
                                }
                            }
                            else
                            {
                                // The blank line after a file part's headers starts the raw data.
                                // Everything left in the body is copied to fileName in 8 KB blocks
                                // and then the loop ends, so only fields that come before the file
                                // part in the body reach Fields.
                                if (string.IsNullOrWhiteSpace(val) && strType == 2)
                                {
                                    using (FileStream fileStream = new FileStream(fileName, System.IO.FileMode.Create, FileAccess.Write, FileShare.Write))
                                    {
                                        streamSize = contentLength - bytNo;
                                        streamSize -= Boundary.Length - 2 - 2 - 2;

                                        byte[] byteBuffer = new byte[8192];
                                        streamSize = 0;
                                        int bytesRead = 0;
                                        while ((bytesRead = body.Read(byteBuffer, 0, 8192)) > 0)
                                        {
                                            streamSize += bytesRead;
                                            fileStream.Write(byteBuffer, 0, bytesRead);
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        val = "";
                    }
                }
                {
                    // Settings go to the existing participant for this IP, or to a new one with
                    // imageUploaded false that AddParticipant stores below.
                    Participant P = null;
                    if (App.participants.IsExistingParticipant(this.ipAddress))
                    {
                        P = App.participants.GetParticipant(ipAddress);
                    }
                    else
                    {
                        P = new Participant();
                        P.ipAddress = this.ipAddress;
                        P.imageUploaded = false;
                    }

                    if (Fields.ContainsKey("participant"))
                    {
                        P.name = Fields["participant"];
                    }

                    // Stored upper-cased, so "title" and "Title" are the same sort choice.
                    if (Fields.ContainsKey("radioSortAs"))
                    {
                        P.sortAs = Fields["radioSortAs"].ToUpper();
                    }

                    // An unticked checkbox is left out of a posted form, so a missing field means
                    // false; only the value "on" means true.
                    if (Fields.ContainsKey("searchCurrentOnly"))
                    {
                        P.searchInCurrent = Fields["searchCurrentOnly"] == "on";
                    }
                    else
                    {
                        P.searchInCurrent = false;
                    }

                    // A non-empty upload is resized to libraryImageWidth as a JPEG at the
                    // participant's image path, replacing any earlier picture there. The raw
                    // upload is then deleted.
                    if (streamSize > 0 && File.Exists(fileName))
                    {
                        P.imageFileName = P.GetImageFileName(fileName);

                        P.imageUploaded = true;

                        FileUtils.FileDelete(P.imageFileName);

                        Graphics.ResizeAndSave(fileName, P.imageFileName, App.config.libraryImageWidth, ImageFormat.Jpeg);

                        FileUtils.FileDelete(fileName);
                    }

                    // A blank name, whether from the form or from an existing record, becomes the
                    // configured default participant name.
                    if (string.IsNullOrWhiteSpace(P.name))
                    {
                        P.name = App.config.defaultParticipantName;
                    }

                    App.participants.AddParticipant(P);
                }
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog(string.Format("HTTP Post process error : {0}", ex.Message));
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Adds search paging nodes the same way the FOLDER case does for folders, using
        /// searchLimit and prevSearchCount, then renders the search template with the entity
        /// exporter. linkUrl is the search URL without start, which this method appends.
        /// </summary>
        private byte[] BuildSearchResult(string keyWord, string linkUrl, int startPos)
        {
            // The keyword itself is shown as the heading through the ParentFolder node.
            mediaLibrary.AddNavigationNode("ParentFolder", keyWord);

            // prevSearchCount is read after the caller's search call. With searchLimit 25, a count
            // of 60 and startPos 25, this gives StartPos 25, StopPos 50, PrevPage linkUrl&start=0
            // and NextPage linkUrl&start=50, since 60 >= 50.
            if (participant.prevSearchCount > 0)
            {
                this.mediaLibrary.AddNavigationNode("StartPos", string.Format("{0}", Math.Max(startPos,1)));
                this.mediaLibrary.AddNavigationNode("StopPos", string.Format("{0}", App.config.searchLimit > participant.prevSearchCount ? participant.prevSearchCount : Math.Min(startPos + App.config.searchLimit, participant.prevSearchCount)));

                this.mediaLibrary.AddNavigationNode("TotalEntities", string.Format("{0}", participant.prevSearchCount));
            }

            if (startPos > 0)
            {
                mediaLibrary.AddNavigationNode("PrevPage", string.Format("{0}&start={1}", linkUrl, (startPos - App.config.searchLimit)));
            }
            if (participant.prevSearchCount >= (startPos + App.config.searchLimit))
            {
                mediaLibrary.AddNavigationNode("NextPage", string.Format("{0}&start={1}", linkUrl, (startPos + App.config.searchLimit)));
            }

            return SendTemplatePage(ipAddress, App.config.templateSearchPage);

        }

        /// <summary>
        /// Sends a redirect to "?action=" plus returnURL when one is given, else plus action, and
        /// stores message on the participant for the next page to show. Every call overwrites
        /// notificationMessage, so a call with no message clears any pending one. Returns false,
        /// which ProcessRequest passes on to mark a redirected request.
        /// </summary>
        public bool ReDirect(string action, string returnURL = "", string message = "")
        {
            string url = string.Empty;

            if (returnURL.IsEmpty())
            {
                url = "?action={0}".FormatWith(action);
            }
            else
            {
                url = "?action={0}".FormatWith(returnURL);
            }
            participant.notificationMessage = message;

            // The target is relative, so only the query changes: a request to "/" is sent on to
            // "/?action=QUEUE".
            response.Redirect(url);
            return false;

        }

    }
}
