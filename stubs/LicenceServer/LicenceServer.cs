// Stand-in for the licence server behind vs_Control.ServerURL: it listens on 127.0.0.1 only and
// refuses every request, in the form that the scripts read. Usage: LicenceServer PORT
using System.Text;
using System.Text.Json;

public static class LicenceServer
{
    static readonly Dictionary<string, string> refusals = new Dictionary<string, string>
    {
        { "user_register", "Registration refused: the licence server does not know this key." },
        { "user_registration_check", "No registration found with this id." },
        { "user_mac_address_check", "No registration found for this MAC address." },
        { "user_mac_address_update", "MAC address update refused: no registration with this id." },
        { "deregister", "Deregistration refused: no registration with this id." }
    };

    public static void Main(string[] args)
    {
        Start(int.Parse(args[0])).WaitForShutdown();
    }

    public static WebApplication Start(int port)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        app.Run(context =>
        {
            string request = refusals.Keys.FirstOrDefault(context.Request.Query.ContainsKey);
            var reply = new
            {
                ADS_APP = new
                {
                    success = false,
                    msg = request == null ? "Unknown request refused." : refusals[request],
                    user_info = new { user_id = "", mac_address = "", user_key = "", registration_id = "", registration_date = "", is_key_blocked = "0" }
                }
            };
            Console.WriteLine("Licence server refused: " + (request ?? context.Request.QueryString.Value));
            return context.Response.Body.WriteAsync(Encoding.UTF8.GetPreamble().Concat(JsonSerializer.SerializeToUtf8Bytes(reply)).ToArray()).AsTask();
        });
        app.Urls.Add("http://127.0.0.1:" + port);
        app.Start();
        return app;
    }
}
