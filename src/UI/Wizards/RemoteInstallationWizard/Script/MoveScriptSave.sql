-- Part 3 of 3: writes the stream to the named file (a string literal), replacing an existing file, and
-- raises an error when any step of the copy failed.
IF @hr = 0 EXEC @hr = sp_OAMethod @stream, 'SaveToFile', NULL, <%FileName%>, 2
IF @hr <> 0
	EXEC sp_OAGetErrorInfo @stream, @source OUT, @description OUT
IF @stream IS NOT NULL
BEGIN
	EXEC sp_OAMethod @stream, 'Close'
	EXEC sp_OADestroy @stream
END
IF @hr <> 0
	RAISERROR('Cannot copy the file to the server: %s', 16, 1, @description)
