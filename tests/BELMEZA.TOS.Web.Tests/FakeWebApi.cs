using System.Net;
using System.Net.Http.Json;

namespace BELMEZA.TOS.Web.Tests;

/// <summary>
/// Stands for the portal's web API in the tests: answers by path (method and path, e.g.
/// "GET tosquery/limit/fhd") and records every request with its headers and body.
/// </summary>
public class FakeWebApi : HttpMessageHandler
{
    public record Call(string Method, string Path, Dictionary<string, string> Headers, string Body);

    private readonly Dictionary<string, Func<HttpResponseMessage>> _answers = new();

    private readonly List<(string Route, string BodyPart)> _failures = new();

    public List<Call> Calls { get; } = new();

    public FakeWebApi Answer(string route, object? body, HttpStatusCode status = HttpStatusCode.OK)
    {
        _answers[route] = () => new HttpResponseMessage(status) { Content = body is string text ? new StringContent(text) : JsonContent.Create(body) };
        return this;
    }

    public FakeWebApi Fail(string route, string message = "failed") => Answer(route, message, HttpStatusCode.InternalServerError);

    /// <summary>Fails the route's requests whose body holds bodyPart; the others get the route's answer.</summary>
    public FakeWebApi FailWhen(string route, string bodyPart)
    {
        _failures.Add((route, bodyPart));
        return this;
    }

    public List<string> Routes => Calls.Select(call => $"{call.Method} {call.Path}").ToList();

    public Call Last(string route) => Calls.Last(call => $"{call.Method} {call.Path}" == route);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Answers later, as a network does: code awaiting a call goes on after the current render.
        await Task.Yield();
        string route = $"{request.Method} {request.RequestUri!.AbsolutePath.TrimStart('/')}";
        string body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
        Calls.Add(new Call(request.Method.Method, request.RequestUri.AbsolutePath.TrimStart('/'),
            request.Headers.ToDictionary(h => h.Key, h => string.Join(",", h.Value)), body));
        if (_failures.Any(f => f.Route == route && body.Contains(f.BodyPart)))
        {
            return new HttpResponseMessage(HttpStatusCode.InternalServerError) { Content = new StringContent("failed") };
        }
        return _answers.TryGetValue(route, out var answer) ? answer() : new HttpResponseMessage(HttpStatusCode.NotFound) { Content = new StringContent($"no answer for {route}") };
    }
}
