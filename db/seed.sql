-- Seed of the novel module (loaded after schema.sql on a new database). Fixed ids, see README.
-- Sites: [user] 1 (site 1, granted the function nov) and [user] 5 (site 5, not granted).
-- Users sign in by carrying sid=... : sid00 (level 00), sid01 (01), sid03 (03), sidmember (plain member), sid05 (owner of site 5).

INSERT INTO [systype] (typeid,typename,typepath) VALUES (16,'novel','novel/index.aspx');

INSERT INTO [user] (userid,siteid,nickname,managerlvl,sid,money,SessionTimeout,idname,functions,isCheck,isCheckSite,MaxPerPage_Default,MaxPerPage_Content,myspace,sitespace,MaxFileSize,UpFileType,Version,sitemoneyname) VALUES (1,1,'站长','00','sid00',1000,0,'','|nov|',0,0,10,1000,0,100,2048,'jpg|jpeg|gif|png|bmp|txt','0|0|0|0|0|0|0|0|0|0|0|0||0|0|0||0|0|0|0|0|0|0|0|0|0|0|0|0|','金币');
INSERT INTO [user] (userid,siteid,nickname,managerlvl,sid,money,SessionTimeout,idname,functions,isCheck,isCheckSite,MaxPerPage_Default,MaxPerPage_Content,myspace,sitespace,MaxFileSize,UpFileType,Version,sitemoneyname) VALUES (2,1,'副站长','01','sid01',100,0,'','',0,0,10,1000,0,100,2048,'jpg|jpeg|gif|png|bmp|txt','0|0|0|0|0|0|0|0|0|0|0|0||0|0|0||0|0|0|0|0|0|0|0|0|0|0|0|0|','金币');
INSERT INTO [user] (userid,siteid,nickname,managerlvl,sid,money,SessionTimeout,idname,functions,isCheck,isCheckSite,MaxPerPage_Default,MaxPerPage_Content,myspace,sitespace,MaxFileSize,UpFileType,Version,sitemoneyname) VALUES (3,1,'版主','03','sid03',100,0,'','',0,0,10,1000,0,100,2048,'jpg|jpeg|gif|png|bmp|txt','0|0|0|0|0|0|0|0|0|0|0|0||0|0|0||0|0|0|0|0|0|0|0|0|0|0|0|0|','金币');
INSERT INTO [user] (userid,siteid,nickname,managerlvl,sid,money,SessionTimeout,idname,functions,isCheck,isCheckSite,MaxPerPage_Default,MaxPerPage_Content,myspace,sitespace,MaxFileSize,UpFileType,Version,sitemoneyname) VALUES (4,1,'书友','02','sidmember',5,0,'','',0,0,10,1000,0,100,2048,'jpg|jpeg|gif|png|bmp|txt','0|0|0|0|0|0|0|0|0|0|0|0||0|0|0||0|0|0|0|0|0|0|0|0|0|0|0|0|','金币');
INSERT INTO [user] (userid,siteid,nickname,managerlvl,sid,money,SessionTimeout,idname,functions,isCheck,isCheckSite,MaxPerPage_Default,MaxPerPage_Content,myspace,sitespace,MaxFileSize,UpFileType,Version,sitemoneyname) VALUES (5,5,'二站站长','01','sid05',0,0,'','',0,0,10,1000,0,100,2048,'jpg|jpeg|gif|png|bmp|txt','0|0|0|0|0|0|0|0|0|0|0|0||0|0|0||0|0|0|0|0|0|0|0|0|0|0|0|0|','金币');
-- members read with the site page size for chapter text (their own MaxPerPage_Content 0 falls back to the site)
UPDATE [user] SET MaxPerPage_Content=0 WHERE userid IN (2,3,4);

-- smallimg: 0 anonymous comments (1 = on) | 1 downloads and e-books (1 = on) | 2 user levels allowed (empty = all) | 3 member submission (1 = on) | 4 skip duplicate check (1) | 5 pager style
INSERT INTO [class] (classid,userid,typeid,classname,adminusername,smallimg,position,siteimg,total,ismodel) VALUES (10,1,16,'小说','','1|1||1|0|0|','left','',2,0);
INSERT INTO [class] (classid,userid,typeid,classname,adminusername,smallimg,position,siteimg,total,ismodel) VALUES (11,1,16,'小说二','','1|1||1|0|0|','left','',0,0);
INSERT INTO [class] (classid,userid,typeid,classname,adminusername,smallimg,position,siteimg,total,ismodel) VALUES (20,5,16,'小说','','1|1||1|0|0|','left','',1,0);

INSERT INTO wap_novel (id,siteid,book_classid,book_title,book_author,book_img,book_info,Protagonists,Process,Nature,Authorized,Star,book_click,book_re,MonthClick,WeekClick,DayClick,FlowerClick,EggClick,FirstIssue,recommendnum,collectionnum,volumenum,SectionsNum,CharNum,lastupdatebook,Oper_userid,Oper_time,LastUpdateTime,LastClickTime,ischeck) VALUES (1,1,10,'山海行记','青木','','山里少年林远离开家乡，渡海远行，寻找传说中能平息风浪的龙宫宝物。','林远,阿潮','连载中','原创','首发','5',120,3,30,12,3,8,1,1,2,1,2,6,1709,'<a href="/novel/book_view.aspx?siteid=1&amp;classid=10&amp;bookid=1&amp;id=6&amp;sid=[sid]">第六章 龙宫秘宝</a>',1,'2024-03-01 09:00:00','2024-05-20 20:00:00','2024-05-20 20:00:00',0);
INSERT INTO wap_novel (id,siteid,book_classid,book_title,book_author,book_img,book_info,Protagonists,Process,Nature,Authorized,Star,book_click,book_re,MonthClick,WeekClick,DayClick,FlowerClick,EggClick,FirstIssue,recommendnum,collectionnum,volumenum,SectionsNum,CharNum,lastupdatebook,Oper_userid,Oper_time,LastUpdateTime,LastClickTime,ischeck) VALUES (2,1,10,'星河旧梦','白露','','一颗落在小镇山坡上的流星。','','连载中','原创','首发','3',0,0,0,0,0,0,0,1,0,0,1,1,67,'<a href="/novel/book_view.aspx?siteid=1&amp;classid=10&amp;bookid=2&amp;id=8&amp;sid=[sid]">第一章 星落</a>',4,'2024-05-10 10:00:00','2024-05-10 10:00:00','2024-05-10 10:00:00',1);
INSERT INTO wap_novel (id,siteid,book_classid,book_title,book_author,book_img,book_info,Protagonists,Process,Nature,Authorized,Star,book_click,book_re,MonthClick,WeekClick,DayClick,FlowerClick,EggClick,FirstIssue,recommendnum,collectionnum,volumenum,SectionsNum,CharNum,lastupdatebook,Oper_userid,Oper_time,LastUpdateTime,LastClickTime,ischeck) VALUES (3,5,20,'江城往事','远山','','老街、茶馆和一块醒木。','','已完结','原创','首发','4',10,0,2,1,0,0,0,1,0,0,1,1,115,'<a href="/novel/book_view.aspx?siteid=5&amp;classid=20&amp;bookid=3&amp;id=7&amp;sid=[sid]">第一章 旧城</a>',5,'2024-04-01 08:00:00','2024-04-01 08:00:00','2024-04-01 08:00:00',0);

INSERT INTO wap_novel_volume (VolumeId,SiteId,BookId,VolumeName,OrderNum,ischeck) VALUES (1,1,1,'第一卷 出山',1,0);
INSERT INTO wap_novel_volume (VolumeId,SiteId,BookId,VolumeName,OrderNum,ischeck) VALUES (2,1,1,'第二卷 入海',2,0);
INSERT INTO wap_novel_volume (VolumeId,SiteId,BookId,VolumeName,OrderNum,ischeck) VALUES (3,5,3,'上卷',1,0);
INSERT INTO wap_novel_volume (VolumeId,SiteId,BookId,VolumeName,OrderNum,ischeck) VALUES (4,1,2,'正文',1,0);

-- rank = SectionId (the reading order); chapter 5 is under review, chapter 6 costs 10 (needMoney)
INSERT INTO wap_novel_sections (SectionId,Siteid,BookId,VolumeId,SectionTitle,ContentURL,AddTime,CharNum,rank,ischeck,needMoney,book_re) VALUES (1,1,1,1,'第一章 少年离乡','upload/1/seed/1.txt','2024-03-01 09:10:00',389,1,0,0,3);
INSERT INTO wap_novel_sections (SectionId,Siteid,BookId,VolumeId,SectionTitle,ContentURL,AddTime,CharNum,rank,ischeck,needMoney,book_re) VALUES (2,1,1,1,'第二章 山中夜雨','upload/1/seed/2.txt','2024-03-08 09:10:00',282,2,0,0,0);
INSERT INTO wap_novel_sections (SectionId,Siteid,BookId,VolumeId,SectionTitle,ContentURL,AddTime,CharNum,rank,ischeck,needMoney,book_re) VALUES (3,1,1,2,'第三章 渡口相逢','upload/1/seed/3.txt','2024-03-15 09:10:00',238,3,0,0,0);
INSERT INTO wap_novel_sections (SectionId,Siteid,BookId,VolumeId,SectionTitle,ContentURL,AddTime,CharNum,rank,ischeck,needMoney,book_re) VALUES (4,1,1,2,'第四章 海上初程','upload/1/seed/4.txt','2024-03-22 09:10:00',510,4,0,0,0);
INSERT INTO wap_novel_sections (SectionId,Siteid,BookId,VolumeId,SectionTitle,ContentURL,AddTime,CharNum,rank,ischeck,needMoney,book_re) VALUES (5,1,1,2,'第五章 孤岛来客','upload/1/seed/5.txt','2024-05-18 20:00:00',94,5,1,0,0);
INSERT INTO wap_novel_sections (SectionId,Siteid,BookId,VolumeId,SectionTitle,ContentURL,AddTime,CharNum,rank,ischeck,needMoney,book_re) VALUES (6,1,1,2,'第六章 龙宫秘宝','upload/1/seed/6.txt','2024-05-20 20:00:00',196,6,0,10,0);
INSERT INTO wap_novel_sections (SectionId,Siteid,BookId,VolumeId,SectionTitle,ContentURL,AddTime,CharNum,rank,ischeck,needMoney,book_re) VALUES (7,5,3,3,'第一章 旧城','upload/5/seed/7.txt','2024-04-01 08:10:00',115,7,0,0,0);
INSERT INTO wap_novel_sections (SectionId,Siteid,BookId,VolumeId,SectionTitle,ContentURL,AddTime,CharNum,rank,ischeck,needMoney,book_re) VALUES (8,1,2,4,'第一章 星落','upload/1/seed/8.txt','2024-05-10 10:10:00',67,8,0,0,0);

INSERT INTO wap_novel_comments (id,siteid,bookid,sectionid,userid,nickname,book_content,book_top,addtime,ischeck) VALUES (1,1,1,1,4,'书友','写得真好，期待更新！',0,'2024-03-02 12:00:00',0);
INSERT INTO wap_novel_comments (id,siteid,bookid,sectionid,userid,nickname,book_content,book_top,addtime,ischeck) VALUES (2,1,1,1,2,'副站长','开篇很吸引人。',0,'2024-03-03 12:00:00',0);
INSERT INTO wap_novel_comments (id,siteid,bookid,sectionid,userid,nickname,book_content,book_top,addtime,ischeck) VALUES (3,1,1,1,0,'匿名','这条评论还在审核中。',0,'2024-03-04 12:00:00',1);

INSERT INTO sys_ad_show (id,siteid,systype,makerid,HangBiaoShi,secondShowTop,secondShowDown,threeShowTop,threeShowDown) VALUES (1,1,'novel',1,0,'','','','');
