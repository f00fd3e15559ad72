// Stand-in for the S3-compatible object store (Cloudflare R2): a GET of bucket/key answers with
// the file at that path under the root folder in the records, for requests signed with the access
// key the records name; a missing object answers S3's NoSuchKey error.
namespace StandIns;

public class R2Server(R2Server.Records records)
{
    public class Records
    {
        public string AccessKey { get; set; }
        public string Root { get; set; }
    }

    public void Map(RouteGroupBuilder r2)
    {
        r2.MapGet("{bucket}/{**key}", (string bucket, string key, HttpRequest request) =>
        {
            if (!request.Headers.Authorization.ToString().Contains($"Credential={records.AccessKey}/"))
            {
                return Error(403, "AccessDenied");
            }
            var root = Path.GetFullPath(records.Root);
            var file = Path.GetFullPath(Path.Combine(root, bucket, key));
            if (!file.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                return Error(404, "NoSuchKey");
            }
            return Results.File(file, "application/octet-stream");
        });
    }

    private static IResult Error(int status, string code) =>
        Results.Content($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>{code}</Code><Message>{code}</Message></Error>", "application/xml", statusCode: status);
}
