-- Runs the program <%FileName%> on the server. Its output comes back one line a row; a single NULL row
-- means it printed nothing, which is success.
DECLARE @command nvarchar(4000)
SET @command = N'"<%FileName%>"'
EXEC master..xp_cmdshell @command
