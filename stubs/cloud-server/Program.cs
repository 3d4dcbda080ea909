// Small working replacement for the program's cloud web API, for running and testing the program
// off-line. Every call is a POST on any path; the APINo header names the operation, UserSeq and
// Password authenticate it, and the body is a JSON array of flat rows. Replies are the envelope
// the client parses: Status, Value, ErrCode and, when there are rows, Result.
//
// Start:  dotnet run --project stubs/cloud-server -- --urls http://127.0.0.1:8765 --data <folder>
//         [--min-app-version 1.0.0.0]
// Without --data the state lives in memory only. Once ready it prints "listening on <url>".
using System.Text.Json.Nodes;
using CloudServer;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var urls = builder.Configuration["urls"];
if (string.IsNullOrEmpty(urls))
{
    urls = "http://127.0.0.1:8765";
    builder.WebHost.UseUrls(urls);
}
foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries))
{
    var host = new Uri(url.Replace("*", "any").Replace("+", "any")).Host;
    if (host != "127.0.0.1" && host != "localhost")
    {
        Console.Error.WriteLine("only loopback addresses (127.0.0.1) are allowed: " + url);
        return 1;
    }
}

var store = new Store(builder.Configuration["data"], builder.Configuration["min-app-version"] ?? "0.0.0.0");

// Operations that run without the UserSeq/Password headers. CheckAppVersion is sent with them,
// but a refusal there would leave the client's login screen waiting, so it is not checked.
var open = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
{
    "RegistUser", "CanLogin", "ReissuePassword", "CheckUserExists", "IndustryList", "CheckAppVersion"
};
var readOnly = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
{
    "CanLogin", "CheckUserExists", "IndustryList", "CheckAppVersion", "GetUserInfo", "DataList",
    "PointList", "MeasurerList", "TagList", "TestCourseList", "InfoList", "GroupUserList", "InviteList"
};
var operations = new Dictionary<string, Func<Store, Request, Reply>>(StringComparer.OrdinalIgnoreCase)
{
    ["RegistUser"] = UserOps.RegistUser,
    ["CanLogin"] = UserOps.CanLogin,
    ["ReissuePassword"] = UserOps.ReissuePassword,
    ["ChangePassword"] = UserOps.ChangePassword,
    ["UpdateUser"] = UserOps.UpdateUser,
    ["GetUserInfo"] = UserOps.GetUserInfo,
    ["CheckUserExists"] = UserOps.CheckUserExists,
    ["CheckAppVersion"] = UserOps.CheckAppVersion,
    ["IndustryList"] = RecordOps.IndustryList,
    ["InfoList"] = RecordOps.InfoList,
    ["ExecDevice"] = RecordOps.ExecDevice,
    ["ExecData"] = RecordOps.ExecData,
    ["DataList"] = RecordOps.DataList,
    ["ExecPoint"] = RecordOps.ExecPoint,
    ["PointList"] = RecordOps.PointList,
    ["ExecMeasurer"] = RecordOps.ExecMeasurer,
    ["MeasurerList"] = RecordOps.MeasurerList,
    ["ExecTag"] = RecordOps.ExecTag,
    ["TagList"] = RecordOps.TagList,
    ["ExecTestCourse"] = RecordOps.ExecTestCourse,
    ["TestCourseList"] = RecordOps.TestCourseList,
    ["RegistGroup"] = GroupOps.RegistGroup,
    ["InviteGroup"] = GroupOps.InviteGroup,
    ["GroupJoin"] = GroupOps.GroupJoin,
    ["UnsubscribeGroup"] = GroupOps.UnsubscribeGroup,
    ["GroupUserList"] = GroupOps.GroupUserList,
    ["InviteList"] = GroupOps.InviteList,
};

var app = builder.Build();
app.MapPost("/{**path}", async (HttpContext context) =>
{
    var headers = context.Request.Headers;
    string body;
    using (var reader = new StreamReader(context.Request.Body))
    {
        body = await reader.ReadToEndAsync();
    }
    var request = new Request(headers["APINo"].ToString(), ParseRows(body));
    Reply reply;
    lock (store)
    {
        try
        {
            if (!operations.TryGetValue(request.ApiNo, out var operation))
            {
                reply = Reply.Error();
            }
            else
            {
                if (!open.Contains(request.ApiNo))
                {
                    request.Caller = store.Authenticate(headers["UserSeq"].ToString(), headers["Password"].ToString());
                }
                reply = operation(store, request);
                if (!readOnly.Contains(request.ApiNo))
                {
                    store.Save();
                }
            }
        }
        catch (ApiError error)
        {
            reply = Reply.Fail(error.Code);
        }
        catch (Exception error)
        {
            Console.Error.WriteLine(request.ApiNo + ": " + error);
            reply = Reply.Error();
        }
    }
    context.Response.ContentType = "application/json; charset=utf-8";
    await context.Response.WriteAsync(reply.ToJson());
});

app.Lifetime.ApplicationStarted.Register(() =>
{
    var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses;
    Console.WriteLine("listening on " + string.Join(" ", addresses));
});
app.Run();
return 0;

// Body rows: a JSON array of objects. Anything else counts as no rows.
static List<JsonObject> ParseRows(string body)
{
    try
    {
        return JsonNode.Parse(body) is JsonArray array ? array.OfType<JsonObject>().ToList() : new List<JsonObject>();
    }
    catch (System.Text.Json.JsonException)
    {
        return new List<JsonObject>();
    }
}
