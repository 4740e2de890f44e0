-- Removes the extended stored procedure <%PROCEDURE%> from master.
IF OBJECT_ID(N'master..<%PROCEDURE%>') IS NOT NULL
	EXEC master..sp_dropextendedproc N'<%PROCEDURE%>'
