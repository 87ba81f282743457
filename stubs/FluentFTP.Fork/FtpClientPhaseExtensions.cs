namespace FluentFTP { }
