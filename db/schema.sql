-- Tables that the page reads: users and departments, organisations, and the three registers.
CREATE TABLE login9 ([key] nvarchar(50), [text] nvarchar(100), parent nvarchar(50), viv bit);
CREATE TABLE rekv (nn decimal(18, 0), naim nvarchar(200));
CREATE TABLE vx (org decimal(18, 0), nom int, datt0 date, dkk0 date, dsnk0 nvarchar(50), ktr bit, nmestonah nvarchar(50),
    pop1 nvarchar(100), pop2 nvarchar(100), pop3 nvarchar(100), pop4 nvarchar(100), pop5 nvarchar(100));
CREATE TABLE [is] (org decimal(18, 0), nomis int, datt0 date, dsk0 date, datisp0 nvarchar(50), kon bit, nmestonah nvarchar(50),
    pop1 nvarchar(100), pop2 nvarchar(100), pop3 nvarchar(100), pop4 nvarchar(100), pop5 nvarchar(100));
CREATE TABLE vnu (org decimal(18, 0), nomis int, datt0 date, dsk0 date, datisp0 nvarchar(50), kon bit, nmestonah nvarchar(50),
    pop1 nvarchar(100), pop2 nvarchar(100), pop3 nvarchar(100), pop4 nvarchar(100), pop5 nvarchar(100));
