#!/usr/bin/env python3
"""Stand-in for the OAuth providers the project talks to (Twitter, Google and its YouTube feed, Yahoo,
LinkedIn, DropBox, Plurk, Facebook, Windows Live, Flickr's getFrob). It is a plain test double, not
their service.

It listens on 127.0.0.1:3128 as an HTTP forward proxy: programs start with
http_proxy=http://127.0.0.1:3128 and keep the providers' real URLs. Plain http arrives in absolute
form; https arrives as CONNECT and is answered over TLS with the certificate that start.sh made
from a local CA. It keeps the tokens, verifiers and codes it issued and refuses (HTTP 401) a request
that carries one it did not issue, or no oauth_signature or consumer key; signatures are not
recomputed. Each request token is logged with its PIN. A request to
http://stand-in/refuse?host=H&status=S (through the proxy; S is 401 unless given) makes it refuse
the next request token at host H with that HTTP status, as a provider that refuses the consumer;
status 0 closes the connection with no answer. An OAuth 2.0 call that posts a form gets the form
back as JSON; a Facebook user who did not grant the "email" scope has no e-mail in the profile.
"""
import json, os, secrets, ssl, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, quote, unquote, urlencode, urlsplit
from xml.sax.saxutils import escape

LOCK = threading.Lock()
REQUEST_TOKENS = {}  # request token -> {"secret", "callback", "verifier", "user"}
ACCESS_TOKENS = {}   # v1 access token -> user
CODES = {}           # v2 code -> user
BEARERS = {}         # v2 access token -> user
USERS = []
REFUSE = {}          # host -> HTTP status of its next, refused request token (http://stand-in/refuse?host=...)

V1_REQUEST = {("api.twitter.com", "/oauth/request_token"), ("www.google.com", "/accounts/OAuthGetRequestToken"),
              ("api.login.yahoo.com", "/oauth/v2/get_request_token"), ("api.linkedin.com", "/uas/oauth/requestToken"),
              ("api.dropbox.com", "/0/oauth/request_token"), ("www.plurk.com", "/OAuth/request_token")}
V1_AUTHORIZE = {("api.twitter.com", "/oauth/authorize"), ("www.google.com", "/accounts/OAuthAuthorizeToken"),
                ("api.login.yahoo.com", "/oauth/v2/request_auth"), ("api.linkedin.com", "/uas/oauth/authenticate"),
                ("www.dropbox.com", "/0/oauth/authorize"), ("www.plurk.com", "/OAuth/authorize")}
V1_ACCESS = {("api.twitter.com", "/oauth/access_token"), ("www.google.com", "/accounts/OAuthGetAccessToken"),
             ("api.login.yahoo.com", "/oauth/v2/get_token"), ("api.linkedin.com", "/uas/oauth/accessToken"),
             ("api.dropbox.com", "/0/oauth/access_token"), ("www.plurk.com", "/OAuth/access_token")}
V2_AUTHORIZE = {("graph.facebook.com", "/oauth/authorize"), ("oauth.live.com", "/authorize")}
V2_TOKEN = {("graph.facebook.com", "/oauth/access_token"), ("oauth.live.com", "/token")}


def new_user(name):
    with LOCK:
        user = {"id": str(1000 + len(USERS)), "name": name or "Jane Doe"}
        USERS.append(user)
    first, _, last = user["name"].partition(" ")
    user.update(first=first, last=last, email=user["name"].lower().replace(" ", ".") + "@example.com")
    return user


def v1_profile(host, path, user):
    """The profile and API answers of the OAuth 1.0 providers, in the formats their clients parse."""
    u = {k: escape(v) for k, v in user.items()}
    if path == "/users/lookup.xml":
        return "application/xml", "<users><user><id>%(id)s</id><name>%(name)s</name><screen_name>%(first)s</screen_name></user></users>" % u
    if path.startswith("/v1/people/~"):
        return "application/xml", "<person><id>%(id)s</id><first-name>%(first)s</first-name><last-name>%(last)s</last-name></person>" % u
    if path == "/v1/yql":
        return "application/xml", ("<query><results><profile><guid>%(id)s</guid><emails><handle>%(email)s</handle></emails>"
                                   "<familyName>%(last)s</familyName><givenName>%(first)s</givenName></profile></results></query>") % u
    if path == "/api/people/@me/@self":
        return "application/json", json.dumps({"entry": {"id": user["id"], "displayName": user["name"]}})
    if path == "/userinfo/email":
        return "application/json", json.dumps({"data": {"email": user["email"], "isVerified": True}})
    if path == "/0/account/info":
        return "application/json", json.dumps({"uid": int(user["id"]), "display_name": user["name"], "email": user["email"]})
    if path == "/APP/Profile/getOwnProfile":
        return "application/json", json.dumps({"user_info": {"id": int(user["id"]), "display_name": user["name"]}})
    if path == "/APP/Timeline/getPlurks":
        return "application/json", json.dumps({"plurks": [{"plurk_id": 1, "owner_id": int(user["id"]), "content": "hello"}]})
    if (host, path) == ("gdata.youtube.com", "/feeds/api/videos/"):
        return "application/atom+xml", ("<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Videos</title><author><name>%(name)s</name></author>"
                                        "<entry><id>video-%(id)s</id><title>A video for %(first)s</title></entry></feed>") % u
    return None


def v2_profile(host, path, user):
    if (host, path) == ("graph.facebook.com", "/me"):
        return json.dumps({key: user[key] for key in ("id", "name", "email") if key in user})
    if (host, path) == ("apis.live.net", "/v5.0/me"):
        return json.dumps({"id": user["id"], "name": user["name"], "emails": {"preferred": user["email"]}})
    return None


def oauth_header(headers):
    value = headers.get("Authorization", "")
    if not value.startswith("OAuth "):
        return {}
    params = {}
    for part in value[6:].split(","):
        key, _, val = part.strip().partition("=")
        params[key] = unquote(val.strip('"'))
    return params


def with_query(url, params, sep="?"):
    return url + ("&" if sep == "?" and "?" in url else sep) + urlencode(params)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    host = None

    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (self.host or "-", fmt % args))

    def reply(self, status, body="", ctype="text/plain", headers=()):
        data = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", ctype + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        for key, value in headers:
            self.send_header(key, value)
        self.end_headers()
        self.wfile.write(data)

    def refuse(self, why):
        self.reply(401, "oauth_problem=" + why)

    def redirect(self, location):
        self.reply(302, "", headers=[("Location", location)])

    def do_CONNECT(self):
        self.send_response(200, "Connection established")
        self.end_headers()
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(self.server.certfile, self.server.keyfile)
        try:
            tls = context.wrap_socket(self.connection, server_side=True)
        except (ssl.SSLError, OSError) as error:
            self.log_message("TLS failed: %s", error)
            self.close_connection = True
            return
        tunnel = Handler.__new__(Handler)
        tunnel.host = self.path.split(":")[0]
        BaseHTTPRequestHandler.__init__(tunnel, tls, self.client_address, self.server)
        self.close_connection = True

    def do_GET(self):
        self.dispatch()

    def do_POST(self):
        self.dispatch()

    def dispatch(self):
        url = urlsplit(self.path)
        host = url.hostname or self.host or self.headers.get("Host", "").split(":")[0]
        self.host = host
        query = dict(parse_qsl(url.query, keep_blank_values=True))
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length).decode("utf-8") if length else ""
        route = (host, url.path)
        if route == ("stand-in", "/refuse"):
            REFUSE[query.get("host")] = int(query.get("status", "401"))
            return self.reply(200, "the next request token at %s is refused" % query.get("host"))
        if route in V1_REQUEST:
            return self.v1_request_token()
        if route in V1_AUTHORIZE:
            return self.v1_authorize(query)
        if route in V1_ACCESS:
            return self.v1_access_token(host)
        if route in V2_AUTHORIZE:
            return self.v2_authorize(query)
        if route in V2_TOKEN:
            return self.v2_token(host, query)
        if route == ("api.flickr.com", "/services/rest/") and query.get("method") == "flickr.auth.getFrob":
            if not query.get("api_key") or not query.get("api_sig"):
                return self.reply(200, "<rsp stat=\"fail\"><err code=\"100\" msg=\"Invalid API Key\" /></rsp>", "text/xml")
            return self.reply(200, "<rsp stat=\"ok\"><frob>fb%s</frob></rsp>" % secrets.token_hex(8), "text/xml")
        if "access_token" in query:
            user = BEARERS.get(query["access_token"])
            if user is None:
                return self.refuse("token_rejected")
            if body:
                return self.reply(200, json.dumps(dict(parse_qsl(body))), "application/json")
            answer = v2_profile(host, url.path, user)
            return self.reply(200, answer, "application/json") if answer else self.reply(404, "no such call")
        oauth = oauth_header(self.headers)
        if not oauth:
            return self.reply(404, "no such call")
        user = ACCESS_TOKENS.get(oauth.get("oauth_token"))
        if user is None or not oauth.get("oauth_signature") or not oauth.get("oauth_consumer_key"):
            return self.refuse("token_rejected")
        if url.path == "/APP/Timeline/plurkAdd":
            form = dict(parse_qsl(body))
            return self.reply(200, json.dumps({"plurk_id": 2, "owner_id": int(user["id"]), "content": form.get("content"),
                                               "qualifier": form.get("qualifier")}), "application/json")
        answer = v1_profile(host, url.path, user)
        if answer is None:
            return self.reply(404, "no such call")
        self.reply(200, answer[1], answer[0])

    def v1_request_token(self):
        oauth = oauth_header(self.headers)
        if self.host in REFUSE:
            status = REFUSE.pop(self.host)
            if status == 0:
                self.close_connection = True
                return
            return self.reply(status, "oauth_problem=consumer_key_refused")
        if not oauth.get("oauth_consumer_key") or not oauth.get("oauth_signature"):
            return self.refuse("parameter_absent")
        token, secret = "rt" + secrets.token_hex(8), secrets.token_hex(12)
        with LOCK:
            REQUEST_TOKENS[token] = {"secret": secret, "callback": oauth.get("oauth_callback", "oob"),
                                     "verifier": str(secrets.randbelow(900000) + 100000), "user": None}
        self.log_message("request token %s PIN %s", token, REQUEST_TOKENS[token]["verifier"])
        self.reply(200, urlencode({"oauth_token": token, "oauth_token_secret": secret, "oauth_callback_confirmed": "true"}))

    def v1_authorize(self, query):
        entry = REQUEST_TOKENS.get(query.get("oauth_token"))
        if entry is None:
            return self.refuse("token_rejected")
        callback = query.get("oauth_callback") or entry["callback"]
        if "deny" in query:
            if callback == "oob":
                return self.reply(200, "<html><body><p>Access denied.</p></body></html>", "text/html")
            return self.redirect(with_query(callback, {"error": "access_denied"}))
        entry["user"] = new_user(query.get("name"))
        if callback == "oob":
            return self.reply(200, "<html><body><p>Signed in as %s. Your PIN: <b id=\"pin\">%s</b></p></body></html>"
                              % (escape(entry["user"]["name"]), entry["verifier"]), "text/html")
        self.redirect(with_query(callback, {"oauth_token": query["oauth_token"], "oauth_verifier": entry["verifier"]}))

    def v1_access_token(self, host):
        oauth = oauth_header(self.headers)
        entry = REQUEST_TOKENS.get(oauth.get("oauth_token"))
        if not oauth.get("oauth_signature") or not oauth.get("oauth_consumer_key"):
            return self.refuse("parameter_absent")
        # OAuth 1.0 providers without a PIN (DropBox) send no verifier; one that is sent must match.
        if entry is None or entry["user"] is None or oauth.get("oauth_verifier") not in ("", None, entry["verifier"]):
            return self.refuse("token_rejected")
        with LOCK:
            del REQUEST_TOKENS[oauth["oauth_token"]]
            token = "at" + secrets.token_hex(8)
            ACCESS_TOKENS[token] = user = entry["user"]
        answer = {"oauth_token": token, "oauth_token_secret": secrets.token_hex(12)}
        if host == "api.twitter.com":
            answer.update(user_id=user["id"], screen_name=user["first"])
        if host == "api.login.yahoo.com":
            answer.update(xoauth_yahoo_guid=user["id"], oauth_session_handle="sh" + secrets.token_hex(6),
                          oauth_expires_in="3600", oauth_authorization_expires_in="86400")
        self.reply(200, urlencode(answer))

    def v2_authorize(self, query):
        redirect_uri = query.get("redirect_uri")
        if not query.get("client_id") or not redirect_uri:
            return self.reply(400, "client_id and redirect_uri are required")
        state = {"state": query["state"]} if "state" in query else {}
        if "deny" in query:
            return self.redirect(with_query(redirect_uri, dict({"error": "access_denied", "error_description": "The user denied access"}, **state)))
        user = new_user(query.get("name"))
        if "graph.facebook.com" == self.host and "email" not in query.get("scope", "").split(","):
            user = {key: value for key, value in user.items() if key != "email"}
        if query.get("response_type") == "token" or query.get("type") == "user_agent":
            token = "bt" + secrets.token_hex(8)
            BEARERS[token] = user
            return self.redirect(with_query(redirect_uri, {"access_token": token, "expires_in": "3600"}, "#"))
        code = "cd" + secrets.token_hex(8)
        CODES[code] = user
        self.redirect(with_query(redirect_uri, dict({"code": code}, **state)))

    def v2_token(self, host, query):
        with LOCK:
            user = CODES.pop(query.get("code"), None)
        if user is None or not query.get("client_id"):
            return self.refuse("code_rejected")
        token = "bt" + secrets.token_hex(8)
        BEARERS[token] = user
        if host == "graph.facebook.com":
            return self.reply(200, urlencode({"access_token": token, "expires": "3600"}))
        self.reply(200, json.dumps({"access_token": token, "expires_in": 3600, "token_type": "bearer"}), "application/json")


if __name__ == "__main__":
    folder = sys.argv[1] if len(sys.argv) > 1 else os.path.dirname(os.path.abspath(__file__))
    server = ThreadingHTTPServer(("127.0.0.1", 3128), Handler)
    server.certfile, server.keyfile = os.path.join(folder, "server.pem"), os.path.join(folder, "server.key")
    server.daemon_threads = True
    server.serve_forever()
