-- Registers the extended stored procedure <%PROCEDURE%> of the library <%DLL%> in master.
IF OBJECT_ID(N'master..<%PROCEDURE%>') IS NULL
	EXEC master..sp_addextendedproc N'<%PROCEDURE%>', N'<%DLL%>'
