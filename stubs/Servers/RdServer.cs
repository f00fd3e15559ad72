// Stand-in for the tax authority's (RD) e-tax XML upload: keeps each XML document a seller posts
// under the seller's tax ID and the document number, and answers with a reference as text. It
// refuses a body that is not a well-formed XML document, a seller tax ID that is not 13 digits
// and a document number that seller has already sent.
using System.Xml;

namespace StandIns;

public class RdServer
{
    public record Upload(string TaxId, string DocumentNo, string Xml, string Reference);

    public List<Upload> Uploads { get; } = new();

    public void Map(RouteGroupBuilder rd)
    {
        rd.MapPost("ebxml", async (string taxId, string documentNo, HttpRequest request) =>
        {
            var xml = await new StreamReader(request.Body).ReadToEndAsync();
            try
            {
                new XmlDocument().LoadXml(xml);
            }
            catch (XmlException ex)
            {
                return Results.BadRequest("Not an XML document: " + ex.Message);
            }
            if (taxId?.Length != 13 || !taxId.All(char.IsAsciiDigit))
            {
                return Results.BadRequest("Invalid seller tax ID");
            }
            lock (Uploads)
            {
                if (string.IsNullOrEmpty(documentNo) || Uploads.Any(it => it.TaxId == taxId && it.DocumentNo == documentNo))
                {
                    return Results.Conflict("Document number missing or already received");
                }
                var reference = "RD" + (Uploads.Count + 1).ToString("D8");
                Uploads.Add(new Upload(taxId, documentNo, xml, reference));
                return Results.Text(reference);
            }
        });
    }
}
