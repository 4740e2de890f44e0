-- Licence of the server-side backup component, as Name/Value rows: the product version and one flag per
-- edition. No licence record of that component is known to this program, so no version row is returned
-- and both editions report 0, which the caller reads as "not licensed".
SELECT Name = CAST(N'Professional Edition' AS nvarchar(128)), Value = 0
UNION ALL
SELECT N'Enterprise Edition', 0
