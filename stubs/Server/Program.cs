// Stand-in for the servers the scripts call: the licensing service, which refuses every voucher
// (status 403 and {"error": ...} naming it), and the narration file server, which serves
// /Kos/<path> from the folder given with --files.
var app = WebApplication.Create(args);
string files = Path.GetFullPath(app.Configuration["files"] ?? ".");

app.MapPost("/api/licenses/voucher", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    return Results.Json(new { error = $"The voucher {form["voucher"]} is not valid." }, statusCode: 403);
});
app.MapGet("/Kos/{**path}", (string path) =>
{
    string file = Path.Combine(files, path);
    return File.Exists(file) ? Results.File(file) : Results.NotFound();
});

app.Run();
