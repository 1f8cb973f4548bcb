// Stand-in for the AgH2O web API (not reachable here): Core's four calls, answered from data.json, where passwords
// are in StrCrypt form and each device's 6 x 6 emitters are a grid: first lat, lon, then row and column spacing.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class AgH2OServer
{
    public static void Main(string[] args) => Start(args).WaitForShutdown();

    public static WebApplication Start(params string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        var data = JsonSerializer.Deserialize<Data>(typeof(AgH2OServer).Assembly.GetManifestResourceStream("data.json"));
        var logins = new ConcurrentDictionary<string, User>();
        var readings = new ConcurrentDictionary<int, double[]>();
        var denied = Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);
        var noTest = Results.Json(new { Err = "No DU test for this account" });

        User Caller(HttpRequest request) => logins.GetValueOrDefault(request.Headers.Authorization.ToString().Replace("Bearer ", ""));

        app.MapPost("/api/security/token", (HttpRequest request) =>
        {
            var form = request.Form;
            var user = data.Users.FirstOrDefault(u => u.UserName == form["username"] && u.Password == form["password"]);
            if (user == null || form["grant_type"] != "password")
                return Results.Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, statusCode: 400);
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            logins[token] = user;
            return Results.Json(new { access_token = token, token_type = "bearer", loginid = user.LoginID });
        });

        app.MapGet("/api/Accounts", (HttpRequest request, string id) =>
        {
            var user = Caller(request);
            if (user == null || user.LoginID != id) return denied;
            var accounts = data.Accounts.Where(a => user.Accounts.Contains(a.CompanyID)).Select(a => new { a.CompanyName, a.CompanyID }).ToArray();
            return Results.Json(new { Account = accounts.Length > 0 ? accounts : null });
        });

        IResult WithTest(HttpRequest request, int id, Func<Test, IResult> answer)
        {
            var user = Caller(request);
            return user == null ? denied : user.Accounts.Contains(id) && data.Accounts.First(a => a.CompanyID == id).Test is Test test ? answer(test) : noTest;
        }

        app.MapGet("/api/DUS", (HttpRequest request, int id) => WithTest(request, id, test =>
        {
            var du = readings.GetOrAdd(id, new double[72]);
            return Results.Json(new
            {
                Err = "", DU = du[..36], Lat = Positions(test.Grid, 0), Lon = Positions(test.Grid, 1),
                DU2 = du[36..], Lat2 = Positions(test.Grid2, 0), Lon2 = Positions(test.Grid2, 1),
                test.Duration, Second36 = test.Grid2 != null ? "true" : "false"
            });
        }));

        app.MapPut("/api/DUS", (HttpRequest request, int id, JsonObject body) => WithTest(request, id, test =>
        {
            var values = new List<double>();
            foreach (var reading in body["DU"].AsArray().Concat(test.Grid2 != null ? body["DU2"].AsArray() : new JsonArray()))
            {
                if (!double.TryParse(reading?.ToString(), out double value))
                    return Results.Json(new { DU = "", FV = "", Err = "Reading " + (values.Count + 1) + " is not a number" });
                values.Add(value);
            }
            readings[id] = values.Concat(new double[72 - values.Count]).ToArray();
            values.Sort();
            double du = values.Take(values.Count / 4).Average() / values.Average() * 100;
            double fv = (values[^1] - values[0]) / values[^1] * 100;
            return Results.Json(new { DU = du.ToString("F1"), FV = fv.ToString("F1"), Err = "" });
        }));

        app.Start();
        return app;
    }

    static double[] Positions(double[] grid, int axis) =>               // axis 0: latitude by row, 1: longitude by column
        Enumerable.Range(0, 36).Select(i => grid == null ? 0 : Math.Round(grid[axis] + (axis == 0 ? i / 6 : i % 6) * grid[axis + 2], 6)).ToArray();

    record Data(User[] Users, Account[] Accounts);
    record User(string UserName, string Password, string LoginID, int[] Accounts);
    record Account(int CompanyID, string CompanyName, Test Test);
    record Test(string Duration, double[] Grid, double[] Grid2);
}
