// Stand-in for a PIM server, which manages other machines: answers the REST routes that PIM_Client
// calls, on 127.0.0.1 and the port given, keeping its state in memory from pim-state.json (or the
// file given second). A request whose credentials ("auth" header or Basic) match no PIM user gets
// 401; one without credentials is served.
//   mono PimServer.exe 8088
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

class PimServer
{
    static readonly JavaScriptSerializer json = new JavaScriptSerializer();
    static Dictionary<string, object> state;
    static int nextId = 100;

    static void Main(string[] args)
    {
        string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pim-state.json");
        state = json.Deserialize<Dictionary<string, object>>(File.ReadAllText(file));
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("PIM server listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            int status = 200;
            object answer;
            if (!Authorized(context.Request))
            {
                status = 401;
                answer = Fail("unauthorized");
            }
            else
            {
                try
                {
                    answer = Route(context.Request.HttpMethod, context.Request.Url.AbsolutePath.Trim('/').Split('/'),
                        body.Length > 0 ? json.Deserialize<Dictionary<string, object>>(body) : new Dictionary<string, object>());
                }
                catch (Exception e) when (e is KeyNotFoundException || e is ArgumentException)
                {
                    answer = Fail(e.Message);
                }
                if (answer == null)
                    answer = Fail("no such route");
                if ((string)((Dictionary<string, object>)answer)["result"] != "0")
                    status = 404;
            }
            Console.WriteLine("{0} {1} {2} -> {3}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, body, status);
            byte[] reply = Encoding.UTF8.GetBytes(json.Serialize(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }
    }

    static bool Authorized(HttpListenerRequest request)
    {
        string user, password;
        if (request.Headers["auth"] != null)
        {
            var credentials = (Dictionary<string, object>)json.Deserialize<Dictionary<string, object>>(request.Headers["auth"])["credentials"];
            user = (string)credentials["username"];
            password = (string)credentials["password"];
        }
        else if (request.Headers["Authorization"] != null && request.Headers["Authorization"].StartsWith("Basic "))
        {
            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(request.Headers["Authorization"].Substring(6))).Split(new[] { ':' }, 2);
            user = pair[0];
            password = pair.Length > 1 ? pair[1] : "";
        }
        else
            return true;
        return Items("pim_users").Any(u => (string)u["username"] == user && (string)u["password"] == password);
    }

    static object Route(string method, string[] path, Dictionary<string, object> body)
    {
        string route = method + " /" + path[0] + (path.Length > 1 ? "/" + path[1] : "") + (path.Length > 2 ? "/" + path[2] : "");
        string id = path.Length > 1 ? path[1] : null;
        switch (route)
        {
            case "GET /nodes": return Ok("nodes", Items("nodes"));
            case "GET /nodes/ips": return Ok("ips", Items("nodes").Select(n => n["ip"]).ToArray());
            case "POST /nodes":
                var node = new Dictionary<string, object> { { "id", (nextId++).ToString() }, { "ip", Field(body, "node", "ip") },
                    { "describe", "" }, { "group_id", "" }, { "proxy_agent", "" }, { "managed", "true" } };
                Items("nodes").Add(node);
                return Ok("node", node);
        }
        if (route == "GET /nodes/" + id) return Ok("node", Find("nodes", "id", id));
        if (route == "PUT /nodes/" + id)
        {
            // An empty value leaves that field as it is.
            var edited = Find("nodes", "id", id);
            foreach (var change in (Dictionary<string, object>)body["node"])
                if ((string)change.Value != "")
                    edited[change.Key] = change.Value;
            return Ok("node", edited);
        }
        if (route == "POST /nodes/" + id + "/action")
        {
            Find("nodes", "id", id)["managed"] = body.ContainsKey("manage_node") ? "true" : body.ContainsKey("unmanage_node") ? "false" : null;
            return Ok("node", Find("nodes", "id", id));
        }
        if (route == "DELETE /nodes/" + id) return Remove("nodes", "id", id);

        switch (route)
        {
            case "GET /confs": return Ok("ranges", Items("ranges"));
            case "GET /confs/elapse": return Ok("elapse", state["elapse"]);
            case "PUT /confs/elapse": return Set("elapse", body["elapse"]);
            case "GET /confs/pw/root": return Ok("root_pwd", state["root_pwd"]);
            case "PUT /confs/pw/root": return Set("root_pwd", body["root_pwd"]);
            case "GET /confs/pim_ip": return Ok("pim_ip", state["pim_ip"]);
            case "PUT /confs/pim_ip": return Set("pim_ip", body["pim_ip"]);
            case "GET /confs/dscv_state": return Ok("dscv_state", state["dscv_state"]);
            case "PUT /confs/db":
                var db = (Dictionary<string, object>)state["db"];
                foreach (var setting in body)
                    db[setting.Key] = setting.Value;
                return Ok("db", db);
            case "POST /confs/db":
                string key = body.Keys.First();
                return Ok(key, ((Dictionary<string, object>)state["db"])[key]);
            case "GET /pim_users":
                return Ok("users", Items("pim_users").Select(u => new Dictionary<string, object> { { "id", u["id"] }, { "username", u["username"] } }).ToArray());
            case "POST /pim_users":
                var user = new Dictionary<string, object> { { "id", (nextId++).ToString() }, { "username", Field(body, "user", "username") }, { "password", Field(body, "user", "password") } };
                Items("pim_users").Add(user);
                return Ok("user", new Dictionary<string, object> { { "id", user["id"] }, { "username", user["username"] } });
            case "GET /events": return Ok("events", Items("events"));
            case "PUT /events/describe":
                var wanted = ((Dictionary<string, object>)body["describe"]).Where(f => (string)f.Value != "").ToList();
                return Ok("describes", Items("describes").Where(d => wanted.All(f => d.ContainsKey(f.Key) && (string)d[f.Key] == (string)f.Value)).ToArray());
            case "POST /act":
                string action = body.Keys.First();
                if (action == "discover" || action == "stop_manual_discover")
                    return Set("manual_discovering", action == "discover" ? "discovering" : "stopped");
                return Set("dscv_state", action == "start_dscv" ? "started" : "stopped");
            case "GET /act/status": return Ok("status", state["manual_discovering"]);
        }
        if (route == "PUT /confs/" + id + "/action")
        {
            var range = Find("ranges", "id", id);
            range["start_ip"] = Field(body, "range", "start_ip");
            range["end_ip"] = Field(body, "range", "end_ip");
            return Ok("range", range);
        }
        if (route == "DELETE /confs/" + id) return Remove("ranges", "id", id);
        if (route == "PUT /pim_users/" + id)
        {
            var changed = Find("pim_users", "id", id);
            if ((string)changed["username"] != Field(body, "user", "name") || (string)changed["password"] != Field(body, "user", "old_pw"))
                return Fail("user name or old password is wrong");
            changed["password"] = Field(body, "user", "new_pw");
            return Ok("user", new Dictionary<string, object> { { "id", id }, { "username", changed["username"] } });
        }
        if (route == "DELETE /pim_users/" + id) return Remove("pim_users", "id", id);
        if (route == "GET /events/" + id) return Ok("event", Find("events", "event_no", id));
        if (route == "GET /events/bynode/" + (path.Length > 2 ? path[2] : null)) return Ok("events", Items("events").Where(e => (string)e["node_id"] == path[2]).ToArray());
        if (route == "DELETE /events/" + id) return Remove("events", "event_no", id);
        return null;
    }

    static List<Dictionary<string, object>> Items(string list)
    {
        if (!(state[list] is List<Dictionary<string, object>>))
            state[list] = ((ArrayList)state[list]).Cast<Dictionary<string, object>>().ToList();
        return (List<Dictionary<string, object>>)state[list];
    }

    static Dictionary<string, object> Find(string list, string key, string value)
    {
        var found = Items(list).FirstOrDefault(i => (string)i[key] == value);
        if (found == null)
            throw new KeyNotFoundException("no " + list + " " + value);
        return found;
    }

    static Dictionary<string, object> Remove(string list, string key, string value)
    {
        Items(list).Remove(Find(list, key, value));
        return Ok("deleted", value);
    }

    static string Field(Dictionary<string, object> body, string part, string field)
    {
        return (string)((Dictionary<string, object>)body[part])[field];
    }

    static Dictionary<string, object> Set(string key, object value)
    {
        state[key] = value;
        return Ok(key, value);
    }

    static Dictionary<string, object> Ok(string key, object value)
    {
        return new Dictionary<string, object> { { "result", "0" }, { key, value } };
    }

    static Dictionary<string, object> Fail(string message)
    {
        return new Dictionary<string, object> { { "result", "-1" }, { "msg", message } };
    }
}
