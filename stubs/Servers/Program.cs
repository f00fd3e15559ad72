// Starts the stand-in servers for the outside HTTP services the program calls (see StandInServers).
StandIns.StandInServers.Build(args).Run();
