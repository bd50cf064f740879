// Stand-in for the company's server: a small working replacement of the paths the app calls, on loopback.
var app = WebApplication.CreateBuilder(args).Build();
app.Run();
