/*
 * Starts the CITU backend web host. It registers MVC controllers, including those in the assembly
 * holding WebSocketsController, then sets up static files, WebSockets and routing. Unmatched
 * routes are served index.html. HSTS is added only outside the development environment. The
 * message publisher worker is started on the thread pool, unawaited, before app.Run blocks serving
 * requests.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using OEMToolsCore.Controllers;

namespace CITUBackend;

class Program
{
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddMvcCore().AddApplicationPart(typeof(WebSocketsController).Assembly);

        builder.Services.AddControllers();
        builder.Services.AddEndpointsApiExplorer();
        var app = builder.Build();

        if (!app.Environment.IsDevelopment())
        {
            app.UseHsts();
        }

        app.UseStaticFiles();
        app.UseWebSockets();
        app.UseRouting();
        app.UseEndpoints(endpoints =>
        {
            endpoints.MapControllers();
            endpoints.MapFallbackToFile("index.html");
        });
        Task.Run(WebSocketsController.MessagesPublisherWorkerAsync);
        Console.WriteLine("Starting CITU Backend...");

        app.Run();
    }
}
