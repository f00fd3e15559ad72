using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

namespace valdaRia.Delivery.Domain.ViewModels;

/// <summary>
/// A download whose body is written by a callback straight into the response stream, so large
/// files and zips are never held whole in memory.
/// </summary>
public class PushStreamResult : FileResult
{
    private readonly Func<Stream, Task> onStreamAvailable;

    public PushStreamResult(Func<Stream, Task> onStreamAvailable, string contentType, string fileDownloadName)
        : base(contentType)
    {
        this.onStreamAvailable = onStreamAvailable;
        FileDownloadName = fileDownloadName;
    }

    public override async Task ExecuteResultAsync(ActionContext context)
    {
        var response = context.HttpContext.Response;
        response.ContentType = ContentType;
        response.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileNameStar = FileDownloadName }.ToString();
        await onStreamAvailable(response.Body);
    }
}
