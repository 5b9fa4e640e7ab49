-- Schema of the novel module (SQLite DDL, loaded through the SQL Server stand-in on a new database file).
-- Declared types give the TDS column types: INTEGER -> bigint, DATETIME -> datetime, NVARCHAR/TEXT -> nvarchar.
-- Datetimes are stored as text yyyy-MM-dd HH:mm:ss.

-- Module types of the portal; a column ([class]) whose type has typepath novel/index.aspx is a novel column.
CREATE TABLE [systype] (
  typeid INTEGER PRIMARY KEY AUTOINCREMENT,
  typename NVARCHAR(50) NOT NULL DEFAULT '',
  typepath NVARCHAR(100) NOT NULL DEFAULT ''
);

-- Users; a site is the row of its owner (siteid = userid), holding the settings of the site too.
CREATE TABLE [user] (
  userid INTEGER PRIMARY KEY AUTOINCREMENT,
  siteid INTEGER NOT NULL DEFAULT 0,
  nickname NVARCHAR(50) NOT NULL DEFAULT '',
  managerlvl NVARCHAR(2) NOT NULL DEFAULT '02',
  sid NVARCHAR(100) NOT NULL DEFAULT '',
  money INTEGER NOT NULL DEFAULT 0,
  SessionTimeout INTEGER NOT NULL DEFAULT 0,
  idname NVARCHAR(50) NOT NULL DEFAULT '',
  isCheck INTEGER NOT NULL DEFAULT 0,
  isCheckSite INTEGER NOT NULL DEFAULT 0,
  MaxPerPage_Default INTEGER NOT NULL DEFAULT 10,
  MaxPerPage_Content INTEGER NOT NULL DEFAULT 0,
  myspace INTEGER NOT NULL DEFAULT 0,
  sitespace INTEGER NOT NULL DEFAULT 0,
  MaxFileSize INTEGER NOT NULL DEFAULT 0,
  UpFileType NVARCHAR(200) NOT NULL DEFAULT '',
  Version NVARCHAR(1000) NOT NULL DEFAULT '',
  sitemoneyname NVARCHAR(20) NOT NULL DEFAULT '',
  functions NVARCHAR(500) NOT NULL DEFAULT ''
);
CREATE INDEX ix_user_sid ON [user] (sid);

-- Columns of a site: userid is the site id.
CREATE TABLE [class] (
  classid INTEGER PRIMARY KEY AUTOINCREMENT,
  userid INTEGER NOT NULL DEFAULT 0,
  typeid INTEGER NOT NULL DEFAULT 0,
  classname NVARCHAR(100) NOT NULL DEFAULT '',
  adminusername NVARCHAR(200) NOT NULL DEFAULT '',
  smallimg NVARCHAR(500) NOT NULL DEFAULT '',
  position NVARCHAR(20) NOT NULL DEFAULT 'left',
  siteimg NVARCHAR(200) NOT NULL DEFAULT '',
  total INTEGER NOT NULL DEFAULT 0,
  ismodel INTEGER NOT NULL DEFAULT 0
);

-- Books.
CREATE TABLE wap_novel (
  id INTEGER PRIMARY KEY AUTOINCREMENT,
  siteid INTEGER NOT NULL DEFAULT 0,
  book_classid INTEGER NOT NULL DEFAULT 0,
  book_title NVARCHAR(100) NOT NULL DEFAULT '',
  book_author NVARCHAR(50) NOT NULL DEFAULT '',
  book_img NVARCHAR(200) NOT NULL DEFAULT '',
  book_info NVARCHAR(2000) NOT NULL DEFAULT '',
  Protagonists NVARCHAR(100) NOT NULL DEFAULT '',
  Process NVARCHAR(50) NOT NULL DEFAULT '',
  Nature NVARCHAR(50) NOT NULL DEFAULT '',
  Authorized NVARCHAR(50) NOT NULL DEFAULT '',
  Star NVARCHAR(50) NOT NULL DEFAULT '',
  book_click INTEGER NOT NULL DEFAULT 0,
  book_re INTEGER NOT NULL DEFAULT 0,
  MonthClick INTEGER NOT NULL DEFAULT 0,
  WeekClick INTEGER NOT NULL DEFAULT 0,
  DayClick INTEGER NOT NULL DEFAULT 0,
  FlowerClick INTEGER NOT NULL DEFAULT 0,
  EggClick INTEGER NOT NULL DEFAULT 0,
  FirstIssue INTEGER NOT NULL DEFAULT 0,
  recommendnum INTEGER NOT NULL DEFAULT 0,
  collectionnum INTEGER NOT NULL DEFAULT 0,
  volumenum INTEGER NOT NULL DEFAULT 0,
  SectionsNum INTEGER NOT NULL DEFAULT 0,
  CharNum INTEGER NOT NULL DEFAULT 0,
  lastupdatebook NVARCHAR(1000) NOT NULL DEFAULT '',
  Oper_userid INTEGER NOT NULL DEFAULT 0,
  Oper_time DATETIME,
  LastUpdateTime DATETIME,
  LastClickTime DATETIME,
  ischeck INTEGER NOT NULL DEFAULT 0
);
CREATE INDEX ix_novel_site ON wap_novel (siteid, book_classid);

-- Volumes of a book.
CREATE TABLE wap_novel_volume (
  VolumeId INTEGER PRIMARY KEY AUTOINCREMENT,
  SiteId INTEGER NOT NULL DEFAULT 0,
  BookId INTEGER NOT NULL DEFAULT 0,
  VolumeName NVARCHAR(100) NOT NULL DEFAULT '',
  OrderNum INTEGER NOT NULL DEFAULT 0,
  ischeck INTEGER NOT NULL DEFAULT 0
);
CREATE INDEX ix_volume_book ON wap_novel_volume (BookId);

-- Chapters; the text is in the file ContentURL, relative to /novel/.
CREATE TABLE wap_novel_sections (
  SectionId INTEGER PRIMARY KEY AUTOINCREMENT,
  Siteid INTEGER NOT NULL DEFAULT 0,
  BookId INTEGER NOT NULL DEFAULT 0,
  VolumeId INTEGER NOT NULL DEFAULT 0,
  SectionTitle NVARCHAR(200) NOT NULL DEFAULT '',
  ContentURL NVARCHAR(300) NOT NULL DEFAULT '',
  AddTime DATETIME,
  CharNum INTEGER NOT NULL DEFAULT 0,
  rank INTEGER NOT NULL DEFAULT 0,
  ischeck INTEGER NOT NULL DEFAULT 0,
  needMoney INTEGER NOT NULL DEFAULT 0,
  book_re INTEGER NOT NULL DEFAULT 0
);
CREATE INDEX ix_sections_book ON wap_novel_sections (BookId, rank);

-- Comments on a book or one of its chapters (sectionid 0 = on the book).
CREATE TABLE wap_novel_comments (
  id INTEGER PRIMARY KEY AUTOINCREMENT,
  siteid INTEGER NOT NULL DEFAULT 0,
  bookid INTEGER NOT NULL DEFAULT 0,
  sectionid INTEGER NOT NULL DEFAULT 0,
  userid INTEGER NOT NULL DEFAULT 0,
  nickname NVARCHAR(50) NOT NULL DEFAULT '',
  book_content NVARCHAR(2000) NOT NULL DEFAULT '',
  book_top INTEGER NOT NULL DEFAULT 0,
  addtime DATETIME,
  ischeck INTEGER NOT NULL DEFAULT 0
);
CREATE INDEX ix_comments_book ON wap_novel_comments (bookid, sectionid);

-- Ad texts of the module of a site (systype novel).
CREATE TABLE sys_ad_show (
  id INTEGER PRIMARY KEY AUTOINCREMENT,
  siteid INTEGER NOT NULL DEFAULT 0,
  systype NVARCHAR(50) NOT NULL DEFAULT '',
  makerid INTEGER NOT NULL DEFAULT 0,
  HangBiaoShi INTEGER NOT NULL DEFAULT 0,
  secondShowTop NVARCHAR(2000) NOT NULL DEFAULT '',
  secondShowDown NVARCHAR(2000) NOT NULL DEFAULT '',
  threeShowTop NVARCHAR(2000) NOT NULL DEFAULT '',
  threeShowDown NVARCHAR(2000) NOT NULL DEFAULT ''
);

-- Per-visitor flags of a site: fuserid is the site id; SubMoneyFlag collects "NOVFL<bookid>," / "NOVEL<sectionid>," markers.
CREATE TABLE [fcount] (
  fid INTEGER PRIMARY KEY AUTOINCREMENT,
  fip NVARCHAR(50) NOT NULL DEFAULT '',
  fuserid INTEGER NOT NULL DEFAULT 0,
  userid INTEGER NOT NULL DEFAULT 0,
  SubMoneyFlag TEXT NOT NULL DEFAULT '',
  ftime DATETIME
);
CREATE INDEX ix_fcount_visitor ON [fcount] (fuserid, userid, fip);

-- Favourites of a user.
CREATE TABLE favdetail (
  id INTEGER PRIMARY KEY AUTOINCREMENT,
  siteid INTEGER NOT NULL DEFAULT 0,
  userid INTEGER NOT NULL DEFAULT 0,
  favtypeid INTEGER NOT NULL DEFAULT 0,
  title NVARCHAR(200) NOT NULL DEFAULT '',
  url NVARCHAR(1000) NOT NULL DEFAULT '',
  addtime DATETIME DEFAULT (datetime('now','localtime'))
);

-- Log of uploaded files (WapTool.SaveUploadFileToLog).
CREATE TABLE wap_upload_log (
  id INTEGER PRIMARY KEY AUTOINCREMENT,
  siteid INTEGER NOT NULL DEFAULT 0,
  userid INTEGER NOT NULL DEFAULT 0,
  filetype NVARCHAR(20) NOT NULL DEFAULT '',
  title NVARCHAR(200) NOT NULL DEFAULT '',
  ext NVARCHAR(20) NOT NULL DEFAULT '',
  sizeKB INTEGER NOT NULL DEFAULT 0,
  filepath NVARCHAR(500) NOT NULL DEFAULT '',
  ischeck INTEGER NOT NULL DEFAULT 0,
  addtime DATETIME
);

-- Money ledger (PageWap.SaveBankLog).
CREATE TABLE wap_bankLog (
  id INTEGER PRIMARY KEY AUTOINCREMENT,
  siteid INTEGER NOT NULL DEFAULT 0,
  userid INTEGER NOT NULL DEFAULT 0,
  actionname NVARCHAR(100) NOT NULL DEFAULT '',
  money INTEGER NOT NULL DEFAULT 0,
  opera_userid INTEGER NOT NULL DEFAULT 0,
  opera_nickname NVARCHAR(50) NOT NULL DEFAULT '',
  remark NVARCHAR(500) NOT NULL DEFAULT '',
  addtime DATETIME
);

-- Visit log: what a visitor is doing (PageWap.VisiteCount).
CREATE TABLE wap_visit_log (
  id INTEGER PRIMARY KEY AUTOINCREMENT,
  siteid INTEGER NOT NULL DEFAULT 0,
  userid INTEGER NOT NULL DEFAULT 0,
  nickname NVARCHAR(50) NOT NULL DEFAULT '',
  ip NVARCHAR(50) NOT NULL DEFAULT '',
  action NVARCHAR(1000) NOT NULL DEFAULT '',
  addtime DATETIME
);

-- Word filter of a site (PageWap.CharReplaceToChar): oldchar is shown as newchar.
CREATE TABLE wap_char_replace (
  id INTEGER PRIMARY KEY AUTOINCREMENT,
  siteid INTEGER NOT NULL DEFAULT 0,
  oldchar NVARCHAR(100) NOT NULL DEFAULT '',
  newchar NVARCHAR(100) NOT NULL DEFAULT ''
);
