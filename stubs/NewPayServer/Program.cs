// Stand-in for the NewPay service: accounts from accounts.json, sales kept in memory, the guest's pay link,
// and the pay callback pushed to each sale's websocket listeners. Start: dotnet run --project stubs/NewPayServer -- --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

var app = WebApplication.Create(args);
app.UseWebSockets();

var accounts = JsonSerializer.Deserialize<AccountsFile>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")), JsonSerializerOptions.Web)!.Accounts;
var sales = new ConcurrentDictionary<string, Sale>();
var listeners = new ConcurrentDictionary<string, ConcurrentDictionary<WebSocket, bool>>();

Account? Authorize(HttpRequest request) => accounts.FirstOrDefault(account =>
    account.ApiKey == request.Headers["ApiKey"] && account.UserToken == request.Headers["UserToken"]);

Sale? FindSale(HttpRequest request, string token) =>
    sales.TryGetValue(token, out var sale) && sale.Account == Authorize(request) ? sale : null;

async Task Push(Sale sale)
{
    var message = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { saleToken = sale.Token, result = sale.Result }, JsonSerializerOptions.Web));
    foreach (var socket in listeners.GetOrAdd(sale.Token, _ => new()).Keys)
        await socket.SendAsync(message, WebSocketMessageType.Text, true, CancellationToken.None);
}

app.MapGet("/", () => "NewPay");

app.MapGet("/api/pos", (HttpRequest request) =>
    Authorize(request) is { } account ? Results.Ok(account.Pos) : Results.Unauthorized());

app.MapPost("/api/sale", (HttpRequest request, SaleRequest body) =>
{
    if (Authorize(request) is not { } account)
        return Results.Unauthorized();
    if (account.Pos.All(pos => pos.PosKey != body.PosKey) || body.Sum <= 0)
        return Results.Ok(new { code = ResponseCode.Error });

    var sale = new Sale(Guid.NewGuid().ToString("N"), account, body, DateTime.UtcNow);
    sales[sale.Token] = sale;
    var host = $"{request.Host}{request.PathBase}";
    return Results.Ok(new
    {
        code = ResponseCode.Success,
        saleToken = sale.Token,
        qrKey = $"{request.Scheme}://{host}/pay/{sale.Token}",
        dataSocket = new { webWocketServer = $"ws://{host}/ws/{sale.Token}" }
    });
});

app.MapGet("/api/sale/{token}", (HttpRequest request, string token) => FindSale(request, token) is { } sale
    ? Results.Ok(new { codeError = ResponseCodeError.Success, code = ResponseCode.Success, result = sale.Result, status = sale.Status, sum = sale.Request.Sum, items = sale.Request.Items })
    : Results.Ok(new { codeError = ResponseCodeError.OperationNotFound, code = ResponseCode.Error }));

app.MapPost("/api/sale/{token}/return", (HttpRequest request, string token) =>
{
    var sale = FindSale(request, token);
    lock (sales)
    {
        var codeError = sale?.Status switch
        {
            null => ResponseCodeError.OperationNotFound,
            TransactionStatus.Refunded => ResponseCodeError.OperationInFundsProcess,
            TransactionStatus.Paid => ResponseCodeError.Success,
            _ => ResponseCodeError.OperationNotPaid
        };
        if (codeError == ResponseCodeError.Success)
            sale!.State = TransactionStatus.Refunded;
        return Results.Ok(new { codeError, code = codeError == ResponseCodeError.Success ? ResponseCode.Success : ResponseCode.Error });
    }
});

// The guest opens the pay link: that is paying, and "?cancel" is declining.
app.MapGet("/pay/{token}", async (HttpRequest request, string token) =>
{
    if (!sales.TryGetValue(token, out var sale))
        return Results.NotFound();
    lock (sales)
    {
        if (sale.Status != TransactionStatus.Created)
            return Results.Conflict(sale.Status.ToString());
        sale.State = request.Query.ContainsKey("cancel") ? TransactionStatus.Canceled : TransactionStatus.Paid;
    }
    await Push(sale);
    return Results.Text(sale.Result == true ? "Оплачено" : "Отменено");
});

app.Map("/ws/{token}", async (HttpContext context, string token) =>
{
    if (!context.WebSockets.IsWebSocketRequest)
        return Results.BadRequest();
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    var sockets = listeners.GetOrAdd(token, _ => new());
    sockets[socket] = true;
    if (sales.TryGetValue(token, out var sale) && sale.Result.HasValue)
        await Push(sale);
    var buffer = new byte[1024];
    while (socket.State == WebSocketState.Open && !(await socket.ReceiveAsync(buffer, CancellationToken.None)).CloseStatus.HasValue) { }
    sockets.TryRemove(socket, out _);
    return Results.Empty;
});

app.Run();

record Pos(string PosKey, string PosName);
record Account(string ApiKey, string UserToken, Pos[] Pos);
record AccountsFile(Account[] Accounts);
record SaleItem(string Title, decimal Amount, decimal Price);
record SaleRequest(string PosKey, decimal Sum, SaleItem[] Items, int PayLifetimeInSecond);

record Sale(string Token, Account Account, SaleRequest Request, DateTime Created)
{
    public TransactionStatus State { get; set; }

    /// <summary>An unpaid sale older than its lifetime reads as cancelled.</summary>
    public TransactionStatus Status => State == TransactionStatus.Created && DateTime.UtcNow > Created.AddSeconds(Request.PayLifetimeInSecond)
        ? TransactionStatus.Canceled
        : State;

    public bool? Result => Status switch { TransactionStatus.Paid => true, TransactionStatus.Created => null, _ => false };
}

enum ResponseCode { Success, Error }
enum ResponseCodeError { Success, OperationInFundsProcess, OperationNotFound, OperationNotPaid }
enum TransactionStatus { Created, Paid, Canceled, Refunded }
