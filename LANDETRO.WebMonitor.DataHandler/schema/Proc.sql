-- <install>/Proc/Proc.db: downloads the engine saw, read by DataHandler.HiddenDownloads for the
-- hidden downloads page. One row per URL, client and user agent; lasttime is
-- 'yyyy-MM-dd HH:mm:ss', count the number of downloads, package 1 for software packages.
CREATE TABLE hiddendownloads (
    url TEXT,
    user TEXT,
    ip TEXT,
    useragent TEXT,
    filetype TEXT,
    contenttype TEXT,
    lasttime TEXT,
    count INTEGER,
    package INTEGER
);
