-- Staging tables that ContentHelper bulk-copies into; the columns go in the order of its DataTables.
CREATE TABLE TmpTopic (
    id nvarchar(1000),
    catid int,
    resource nvarchar(2000)
);

CREATE TABLE TmpExternalPage (
    about nvarchar(2000),
    title nvarchar(1000),
    description nvarchar(4000),
    priority int,
    topic nvarchar(1000),
    catId int,
    uksite int,
    ages nvarchar(50),
    mediadate nvarchar(50),
    type nvarchar(50)
);
