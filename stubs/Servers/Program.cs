StandIns.StandInServers.Build(args).Run();
