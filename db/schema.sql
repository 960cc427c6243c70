-- ProjectSum database for PostgreSQL 15 (standing in for the SQL Server database the code was written for):
-- the tables, the view V_Logistics, the procedures pro_ABaudit/pro_ABCaudit and the rows a first start needs.
-- Names are unquoted, so the code's mixed spellings (Signon/signon, OpTs/Opts ...) all match.
-- Load as the projectsum role after stubs/SqlServerStandIn/tsql-compat.sql.
-- Dates the code writes and reads as text ('yyyy-mm-dd', SUBSTRING'ed) are varchar; numbers the code
-- treats as text (Submit, Cost, WorkLoad ...; may be '' or '/') are varchar; datetime is timestamp(3).

create table Signon (
  Id varchar(50) primary key,
  Password varchar(50),
  IdGroup varchar(20),
  Name varchar(50),
  Track varchar(10) default 'N',      -- 'Y': write a LoginRec row at login
  Mail varchar(10) default 'N',       -- 'Y': mail a login notice
  Opts timestamp(3),
  AuthLevel int not null default 1    -- 4 = administrator
);

create table LoginRec (
  Id varchar(50),
  Ip varchar(200),
  OpTs timestamp(3)
);

create table OpRec (
  Type varchar(1),                    -- P TaiZhang, S t_schedule, B BianZhi, O file operations, R reports
  Serial int,
  Id varchar(50),
  Op varchar(100),
  Remark text,
  OpTs timestamp(3)
);

create table TaiZhang (
  Serial int primary key,
  Op varchar(50),
  ProjectName varchar(200),
  Owner varchar(100),
  BizType varchar(50),
  AttorneyDate varchar(20),
  ReportDate varchar(20),
  ReportSerial varchar(50),           -- IXLERIO-H13-yyyy-nnn (year at 13, number at 18)
  Submit varchar(30),
  Approve varchar(30),
  BillPlan varchar(10),
  Cost varchar(30),
  Formula varchar(500),
  AttorneyType varchar(20),
  OADate varchar(20),
  Archive varchar(20),
  Request varchar(20),
  ProType varchar(50),
  ProStatus varchar(20),
  ArcTs timestamp(3),
  ReqTs timestamp(3),
  OpTs timestamp(3),
  Code1 varchar(50),
  Code2 varchar(50),
  Scan varchar(20),
  Remark varchar(1000),
  Zjy varchar(50),
  Zjs varchar(50),
  StampDate varchar(20)
);

create table BianZhi (
  Serial int primary key,
  Op varchar(50),
  ProjectName varchar(200),
  Owner varchar(100),
  AttorneyDate varchar(20),
  ReportDate varchar(20),
  Approve varchar(30),
  Cost varchar(30),
  OADate varchar(20),
  Archive varchar(20),
  Request varchar(20),
  Code1 varchar(50),
  Code2 varchar(50),
  Scan varchar(20),
  Remark varchar(1000),
  Zjy varchar(50),
  Zjs varchar(50),
  StampDate varchar(20),
  ProType varchar(50),
  ProStatus varchar(20),
  Formula varchar(500),
  BillPlan varchar(10),
  OpTs timestamp(3)
);

create table t_schedule (
  Serial int primary key,
  ProjName varchar(200),
  Owner varchar(100),
  BizType varchar(50),
  AttoDate varchar(20),
  AttoType varchar(20),
  PlanDate varchar(50),
  ActuDate varchar(50),
  Op varchar(50),
  Status varchar(20),
  Progress text,
  ReportSerial varchar(50),
  OpTs timestamp(3)
);

create table Owner (
  Id int,                             -- group of related companies
  Serial int,
  Name varchar(100),
  TaxNum varchar(50),
  Address varchar(200),
  Phone varchar(50),
  BankAccount varchar(50),
  BankName varchar(100),
  primary key (Id, Serial)
);

create table Logistics (
  Id int primary key,                 -- = Owner.Id
  Address varchar(200),
  Name varchar(50),
  Phone varchar(50),
  Position varchar(200)
);

-- Id is kept 1..n: deleting renumbers with "update BizType set id=id-1 where Id>n", checked at statement end
create table BizType (
  Id int primary key deferrable initially immediate,
  Name varchar(50)
);

create table Aaudit (
  RepSerial varchar(50),
  Id int,
  Project varchar(100),
  Part varchar(100),
  SubPart varchar(100),
  Code varchar(50),
  Item varchar(200),
  Unit varchar(50),
  WorkLoad varchar(50),
  Price varchar(50),
  Consume varchar(50),
  constraint pk_aaudit primary key (RepSerial, Project, Part, SubPart, Code, Item)
);
create table Baudit (like Aaudit);
alter table Baudit add constraint pk_baudit primary key (RepSerial, Project, Part, SubPart, Code, Item);
create table Caudit (like Aaudit);
alter table Caudit add constraint pk_caudit primary key (RepSerial, Project, Part, SubPart, Code, Item);

-- A and B side by side (filled by pro_ABaudit)
create table T_ABaudit (
  RepSerial varchar(50),
  Project varchar(100),
  Part varchar(100),
  SubPart varchar(100),
  aId int,
  bId int,
  aCode varchar(50), aItem varchar(200), aUnit varchar(50), aWorkLoad varchar(50), aPrice varchar(50), aConsume varchar(50),
  bCode varchar(50), bItem varchar(200), bUnit varchar(50), bWorkLoad varchar(50), bPrice varchar(50), bConsume varchar(50)
);

-- A and B merged, one row per item (filled by pro_ABaudit, read by the C upload and pro_ABCaudit)
create table ABaudit (
  RepSerial varchar(50),
  abId int,
  Project varchar(100),
  Part varchar(100),
  SubPart varchar(100),
  abCode varchar(50), abItem varchar(200), abUnit varchar(50),
  aWorkLoad varchar(50), aPrice varchar(50), aConsume varchar(50),
  bWorkLoad varchar(50), bPrice varchar(50), bConsume varchar(50)
);

-- AB and C side by side (filled by pro_ABCaudit)
create table T_ABCaudit (
  RepSerial varchar(50),
  Project varchar(100),
  Part varchar(100),
  SubPart varchar(100),
  abId int,
  cId int,
  abCode varchar(50), abItem varchar(200), abUnit varchar(50),
  cCode varchar(50), cItem varchar(200), cUnit varchar(50),
  aWorkLoad varchar(50), aPrice varchar(50), aConsume varchar(50),
  bWorkLoad varchar(50), bPrice varchar(50), bConsume varchar(50),
  cWorkLoad varchar(50), cPrice varchar(50), cConsume varchar(50)
);

create table ProType (
  RepSerial varchar(50) primary key,
  ProjName varchar(200),
  ProType varchar(20),                -- 预算 / 结算
  RptType varchar(50)
);

create table AuditType (
  RepSerial varchar(50),
  AuditType varchar(20),              -- 合同 / 送审 / 审核
  primary key (RepSerial, AuditType)
);

-- newest projects with their shipping address (Lable: select top 14 ... order by Serial desc)
create view V_Logistics as
  select a.Serial, a.ProjectName, a.Owner, a.ReportSerial, b.Id, c.Address, c.Name, c.Phone
  from TaiZhang a join Owner b on a.Owner = b.Name join Logistics c on b.Id = c.Id;

-- execute pro_ABaudit 'RepSerial' (the stand-in sends CALL): A and B rows matched on
-- Project/Part/SubPart/Code/Item (one code may carry several item names); rows on one side only stay
create procedure pro_ABaudit(p_RepSerial varchar) language sql as $$
  insert into T_ABaudit(RepSerial, Project, Part, SubPart, aId, bId,
      aCode, aItem, aUnit, aWorkLoad, aPrice, aConsume, bCode, bItem, bUnit, bWorkLoad, bPrice, bConsume)
    select p_RepSerial, coalesce(a.Project, b.Project), coalesce(a.Part, b.Part), coalesce(a.SubPart, b.SubPart), a.Id, b.Id,
      a.Code, a.Item, a.Unit, a.WorkLoad, a.Price, a.Consume, b.Code, b.Item, b.Unit, b.WorkLoad, b.Price, b.Consume
    from (select * from Aaudit where RepSerial = p_RepSerial) a
    full join (select * from Baudit where RepSerial = p_RepSerial) b
      on a.Project = b.Project and a.Part = b.Part and a.SubPart = b.SubPart and a.Code = b.Code and a.Item = b.Item;
  insert into ABaudit(RepSerial, abId, Project, Part, SubPart, abCode, abItem, abUnit,
      aWorkLoad, aPrice, aConsume, bWorkLoad, bPrice, bConsume)
    select RepSerial, coalesce(bId, aId), Project, Part, SubPart, coalesce(bCode, aCode), coalesce(bItem, aItem),
      coalesce(bUnit, aUnit), aWorkLoad, aPrice, aConsume, bWorkLoad, bPrice, bConsume
    from T_ABaudit where RepSerial = p_RepSerial;
$$;

-- execute pro_ABCaudit 'RepSerial': the merged AB rows against the C (audited) rows
create procedure pro_ABCaudit(p_RepSerial varchar) language sql as $$
  insert into T_ABCaudit(RepSerial, Project, Part, SubPart, abId, cId, abCode, abItem, abUnit, cCode, cItem, cUnit,
      aWorkLoad, aPrice, aConsume, bWorkLoad, bPrice, bConsume, cWorkLoad, cPrice, cConsume)
    select p_RepSerial, coalesce(ab.Project, c.Project), coalesce(ab.Part, c.Part), coalesce(ab.SubPart, c.SubPart),
      ab.abId, c.Id, ab.abCode, ab.abItem, ab.abUnit, c.Code, c.Item, c.Unit,
      ab.aWorkLoad, ab.aPrice, ab.aConsume, ab.bWorkLoad, ab.bPrice, ab.bConsume, c.WorkLoad, c.Price, c.Consume
    from (select * from ABaudit where RepSerial = p_RepSerial) ab
    full join (select * from Caudit where RepSerial = p_RepSerial) c
      on ab.Project = c.Project and ab.Part = c.Part and ab.SubPart = c.SubPart and ab.abCode = c.Code and ab.abItem = c.Item;
$$;

-- first start: the administrator (password admin, stored as '*' + password) and the business types
insert into Signon(Id, Password, IdGroup, Name, Track, Mail, Opts, AuthLevel)
  values ('admin', '*admin', 'Admin', '管理员', 'N', 'N', getdate(), 4);
insert into BizType(Id, Name) values (1, '预算审核'), (2, '货物采购预算审核'), (3, '结算审核'), (4, '货物采购结算审核');
