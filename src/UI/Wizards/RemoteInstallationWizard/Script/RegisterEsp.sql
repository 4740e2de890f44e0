-- Registers the server agent's extended stored procedures of the library {0} in master.
USE master
IF OBJECT_ID(N'master..xp_qlr_version') IS NULL EXEC sp_addextendedproc N'xp_qlr_version', N'{0}'
IF OBJECT_ID(N'master..xp_qlr_logfile') IS NULL EXEC sp_addextendedproc N'xp_qlr_logfile', N'{0}'
IF OBJECT_ID(N'master..xp_qlr_loginfo') IS NULL EXEC sp_addextendedproc N'xp_qlr_loginfo', N'{0}'
IF OBJECT_ID(N'master..xp_qlr_logread') IS NULL EXEC sp_addextendedproc N'xp_qlr_logread', N'{0}'
