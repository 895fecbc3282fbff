-- The database of genericfunctions, on PostgreSQL 15 with orafce standing in for Oracle.
-- Loaded into an empty database: psql -v ON_ERROR_STOP=1 -d <db> -f db/schema.sql
CREATE EXTENSION IF NOT EXISTS orafce;

-- Oracle's functions and DATE type (orafce's oracle schema) come before PostgreSQL's own.
DO $$ BEGIN
  EXECUTE format('ALTER DATABASE %I SET search_path = oracle, "$user", public, pg_catalog', current_database());
END $$;
SET search_path = oracle, "$user", public, pg_catalog;

-- ===== Common: logins and clients =====
-- Branches a sub-HO user may see (the branch filter's subquery when the list is long).
CREATE TABLE ldv_3006 (
  firm_number      varchar(10) NOT NULL,
  user_id_code     varchar(30) NOT NULL,
  branch_id_code   varchar(20) NOT NULL,
  admin_dealership numeric(1)  DEFAULT 1
);

-- Client master: the branch filter's columns (alias A in the reports) and the client's details.
CREATE TABLE client_master (
  firmnumber        varchar(10) NOT NULL,
  client_code       varchar(20) NOT NULL,
  client_name       varchar(100),
  branch_num        varchar(20),
  family_code       varchar(20),
  subfamily_code    varchar(20),
  dealer_code       varchar(20),
  prev_dealer_code  varchar(20),
  cur_dealer_code   varchar(20),
  team_leader       varchar(20),
  introducer_code   varchar(20),
  relationship_id   varchar(20),
  subbrokerage_id   varchar(20),
  pan_no            varchar(10),
  PRIMARY KEY (firmnumber, client_code)
);

-- ===== getTipoftheday =====
CREATE TABLE tipoftheday (
  tipno   numeric(6) PRIMARY KEY,
  tiptext varchar(500) NOT NULL,
  active  numeric(1) DEFAULT 1
);

-- ===== Files imported and exported (Ldcommon.setUserImportFilesstat writes, FileImportExportstat reads) =====
CREATE TABLE user_import_filesstat (
  firmnumber        varchar(10),
  userid            varchar(30),
  transactiondate   date,
  filetype          varchar(100),
  filename          varchar(500),
  importmode        varchar(10),
  filemode          varchar(10),
  skippedrecords    numeric(12) DEFAULT 0,
  totalrecords      numeric(12) DEFAULT 0,
  processedrecords  numeric(12) DEFAULT 0,
  filesize          numeric(15) DEFAULT 0,
  filedatetime      date,
  rejectedrecords   numeric(12) DEFAULT 0,
  duplicaterecords  numeric(12) DEFAULT 0,
  createddate       date DEFAULT sysdate()
);

-- ===== LdAddon.getExchangeparameter: exchange parameters (issue 6) =====
-- One value per firm, exchange and parameter code (e.g. GENRACC, the firm's id at the exchange).
CREATE TABLE exchange_parameter (
  firmnumber     varchar(10) NOT NULL,
  exchange_code  varchar(10) NOT NULL,
  excparcod      varchar(30) NOT NULL,
  excparval      varchar(200),
  PRIMARY KEY (firmnumber, exchange_code, excparcod)
);

-- ===== Circulars, research and trading calls (issue 3) =====
-- Each firm's customer-information database is the schema ucidatabase<firmnumber>: here firm 1's.
CREATE SCHEMA IF NOT EXISTS ucidatabase1;
CREATE TABLE ucidatabase1.customized_circular (
  circular_id     varchar(20) PRIMARY KEY,
  exchange_code   varchar(10),
  segment         varchar(20),
  circular_no     varchar(30),
  pdf_file        varchar(200),
  pdf_file_source bytea,
  active_yn       char(1) DEFAULT '1'
);
CREATE TABLE ucidatabase1.customized_research_report (
  research_id       varchar(20),
  scrip_code        varchar(20),
  ifpopupclick      numeric(1) DEFAULT 0,
  pdf_document_file bytea
);
CREATE TABLE ucidatabase1.tran_events_log (
  event_id                numeric(12) PRIMARY KEY,
  source                  char(1),
  scrip_code              varchar(20),
  research_id             varchar(20),
  event_name              varchar(5),
  fb_source               char(1),
  seconds                 numeric(12),
  click_type              varchar(20),
  fileextension           varchar(10),
  source_screenresolution varchar(10)
);
CREATE TABLE ucidatabase1.tran_pagecalculation (events_id numeric(12), seconds numeric(12));
CREATE TABLE ucidatabase1.tran_timediff (events_id numeric(12));
CREATE TABLE ucidatabase1.tran_position (events_id numeric(12), pagefooter_text1 varchar(200));
CREATE TABLE ucidatabase1.user_activity_log (
  log_detailid    numeric(12),
  entry_on        date,
  event_detailid  numeric(12),
  module_id       varchar(3),
  activitytype_id varchar(3)
);

-- Trading calls; the research users' segments are in the schema that gcResearchDB names (here researchdb).
CREATE SCHEMA IF NOT EXISTS rsrctradingcall;
CREATE SCHEMA IF NOT EXISTS researchdb;
CREATE TABLE rsrctradingcall.rs_tradingcall_new (
  firmnumber          varchar(10),
  subheadid           varchar(20),
  scripcode           varchar(20),
  series              varchar(10),
  shortdesc           varchar(200),
  resrecodtnum        numeric(12),
  resrecodtdt         date,
  firstpublish_dt     date,
  resconfirm          numeric(2),
  pdfversion          varchar(20),
  messagetosupervisor varchar(200),
  hldorder            numeric(1),
  login_uuid          varchar(40)
);
CREATE TABLE rsrctradingcall.rs_research_authority (
  firmnumber varchar(10),
  userid     varchar(30),
  login_uuid varchar(40),
  deactive   char(1)
);
CREATE TABLE researchdb.rs_users_segment (
  firmnumber  varchar(10),
  userid      varchar(30),
  login_uuid  varchar(40),
  segment_now varchar(20),
  deactive    char(1)
);
CREATE TABLE rsrctradingcall.rs_scrip_internal (
  firmnumber varchar(10),
  scripcode  varchar(20),
  series     varchar(10),
  subheadid  varchar(20),
  issueid    varchar(20)
);
CREATE TABLE rsrctradingcall.rs_document_upload_tbl (
  firmnumber       varchar(10),
  scripcode        varchar(20),
  researchreportid varchar(20),
  filename         varchar(200),
  localfilename    varchar(200),
  documenttype     varchar(10),
  filebyte         bytea
);

-- ===== getLiendetails, getIncomedtexprydetails, ItTurnover, getPaymentstopdetails, getClientDPIDCreation, getFinEarlypayindetails, getEarlypayindetails (issue 7) =====
-- getLiendetails: the CRM's filtered views (schema CRMSchema), commission statements and their lookups.
CREATE SCHEMA IF NOT EXISTS crmschema;
CREATE TABLE crmschema.new_commission_statements (
  new_commission_statementsid     varchar(40) PRIMARY KEY,
  organizationid                  varchar(10),
  new_insurancecompanyaccountsid  varchar(40),
  new_recipientbranch             varchar(40),
  new_agent2                      varchar(40),
  owninguser                      varchar(40),
  new_typeofagreement             varchar(40),
  new_agreementdate               date,
  new_agreementnumber             varchar(40),
  new_agreementtypepolicynumber   varchar(40),
  new_mandatorid                  varchar(40),
  new_payeecode                   varchar(40),
  new_payeename                   varchar(100),
  new_periodasatdate              date,
  new_liensurplusamount           numeric(15,2),
  new_liensurplusamountexvat      numeric(15,2),
  new_liencommission              numeric(15,2),
  new_liensurpluscommissionrate   numeric(7,3)
);
CREATE TABLE crmschema.filterednew_insurancecompanyaccounts (
  new_insurancecompanyaccountsid  varchar(40) PRIMARY KEY,
  organizationid                  varchar(10),
  statecode                       varchar(10) DEFAULT 'Active',
  new_accountholder               varchar(40),   -- the insurance company
  new_icbranchesid                varchar(40),
  new_name                        varchar(100)
);
CREATE TABLE crmschema.filterednew_insurancecompanies (
  new_insurancecompaniesid  varchar(40) PRIMARY KEY,
  organizationid            varchar(10),
  statecode                 varchar(10) DEFAULT 'Active',
  new_name                  varchar(100)
);
CREATE TABLE crmschema.filterednew_icbranches (
  new_icbranchesid  varchar(40) PRIMARY KEY,
  organizationid    varchar(10),
  statecode         varchar(10) DEFAULT 'Active',
  new_name          varchar(100)
);
-- The agencies (firms); new_mandbranch, firmgroup and systemuser are what a branch login is filtered on.
CREATE TABLE crmschema.filterednew_firm (
  new_firmid      varchar(40) PRIMARY KEY,
  organizationid  varchar(10),
  statecode       varchar(10) DEFAULT 'Active',
  new_firmname    varchar(100),
  new_firmnumber  varchar(20),
  new_mandid      varchar(40),
  new_mandbranch  varchar(20),
  firmgroup       varchar(20),
  systemuser      varchar(40)
);
CREATE TABLE crmschema.filterednew_management (
  new_managementid      varchar(40) PRIMARY KEY,
  organizationid        varchar(10),
  statecode             varchar(10) DEFAULT 'Active',
  new_managementbranch  varchar(40)
);
CREATE TABLE crmschema.filterednew_managementbranches (
  new_mandbranchesid    varchar(40) PRIMARY KEY,
  organizationid        varchar(10),
  statecode             varchar(10) DEFAULT 'Active',
  new_managementregion  varchar(40),
  new_name              varchar(100)
);
CREATE TABLE crmschema.filterednew_managementregions (
  new_managementregionid  varchar(40) PRIMARY KEY,
  organizationid          varchar(10),
  statecode               varchar(10) DEFAULT 'Active',
  new_zone                varchar(40),
  new_regionname          varchar(100)
);
CREATE TABLE crmschema.filterednew_zone (
  new_zoneid      varchar(40) PRIMARY KEY,
  organizationid  varchar(10),
  statecode       varchar(10) DEFAULT 'Active',
  new_name        varchar(100)
);
CREATE TABLE crmschema.filteredsystemuser (
  systemuserid    varchar(40) PRIMARY KEY,
  organizationid  varchar(10),
  owninguser      varchar(30),   -- the login user whose agencies a sub-HO login may see
  fullname        varchar(100),
  domainname      varchar(100),
  new_team        varchar(40)
);
-- The same users, named without the schema (the sub-HO filter's subquery).
CREATE VIEW filteredsystemuser AS SELECT * FROM crmschema.filteredsystemuser;

-- getIncomedtexprydetails: the report's work table (its layout is what the report returns).
CREATE TABLE gftempstorement (
  firmnumber      varchar(10),
  branchname      varchar(20),
  branchcode      varchar(20),
  region          varchar(20),
  zone            varchar(20),
  clientcode      varchar(20),
  incomeamount    numeric(15,2),
  expirydate      date
);

-- ItTurnover: sales vouchers (xssales), their general company (xgenco), positions (xposition),
-- voucher summary and codes, sub-ledger (xledgersub), customers, agents and sales owners.
CREATE TABLE xssales (
  ag_firmnumber    varchar(10),
  ag_c_year        varchar(10),
  ag_vchcode       varchar(10),
  ag_cmpocode      varchar(20),
  ag_cmpmocode     varchar(20),
  ag_cmpgroupcode  varchar(20),
  ag_cmpmcode      varchar(20),
  ag_cmpcustcode   varchar(20),
  agc_firmnumber   varchar(10),
  agc_customerid   numeric(10),
  advm             varchar(20),
  vvcode           varchar(20),
  sl_firmnumber    varchar(10),
  sl_loccode       varchar(10)
);
CREATE TABLE xgenco (
  genco          varchar(20),
  xg_advm        varchar(20),
  xg_poscode     varchar(20),
  xg_mcode       varchar(20),
  xg_combrcode   varchar(20),
  xbrm_brcode    varchar(20),
  xbrm_xbrid     varchar(20),
  in_subgencode  varchar(20)
);
CREATE TABLE xposition (
  brcode                    varchar(20),
  pos_firmnumber            varchar(10),
  pos_sicode                varchar(20),
  pos_x                     varchar(10),
  pos_refadvm               varchar(20),
  pos_poscode               varchar(20),
  pos_refmcode              varchar(20),
  pos_refsicode             varchar(20),
  pos_postag                varchar(10),
  postag                    varchar(10),
  pos_vchcode               varchar(10),
  pos_date                  date,
  pos_refprsncode0          varchar(20),
  pos_refmajorgroupcode0    varchar(20),
  pos_sales_amt             numeric(15,2),
  pos_purchase_amt          numeric(15,2),
  pos_lockin_amt            numeric(15,2),
  pos_channelfund_amt       numeric(15,2),
  pos_alm1_amt              numeric(15,2),
  pos_alm2_amt              numeric(15,2),
  pos_alm3_amt              numeric(15,2),
  pos_lockin_lock_amt       numeric(15,2),
  pos_channelfund_lock_amt  numeric(15,2),
  pos_alm1_lock_amt         numeric(15,2),
  pos_alm2_lock_amt         numeric(15,2),
  pos_alm3_lock_amt         numeric(15,2)
);
CREATE TABLE xvouchersummary (
  voucherno         varchar(20),
  branchcode        varchar(20),
  vouchertag        varchar(10),
  voucherdate       date,
  xsv_firmnumber    varchar(10),
  xsv_activestatus  varchar(10),
  xsv_vchcategory   varchar(20)
);
CREATE TABLE xvouchercode (
  vchcode  varchar(10),
  vchname  varchar(60)
);
CREATE TABLE xledgersub (
  il_firmnumber  varchar(10),
  il_sicode      varchar(20),
  il_sosicode    varchar(20),
  il_x           varchar(10),
  il_slcode      varchar(20),
  il_slmcode     varchar(20),
  il_ctlcode     varchar(20),
  il_date        date,
  il_creditamt   numeric(15,2)
);
CREATE TABLE xcustomers (
  cu_firmnumber  varchar(10),
  cu_customerid  numeric(10),
  cu_custtype    varchar(5)
);
CREATE TABLE xagent (
  agm_sagentown  numeric(10)
);
CREATE TABLE xsalesowners (
  agm_sowner       numeric(10),
  agm_sown         numeric(10),
  agm_owncategory  varchar(10)
);
CREATE TABLE xsysconfig1 (
  firmnumber      varchar(10),
  configcategory  varchar(40),
  configkeyword   varchar(40),
  confvalues      varchar(40)
);
-- Branches, with the sub-HO (brmain_subsano) and branch manager (brmain_useris_brmanager) of each.
CREATE TABLE xbranch (
  brcode      varchar(20),
  brname      varchar(100),
  firmnumber  varchar(10),
  subho       numeric(1) DEFAULT 0,
  brmanager   varchar(30)
);
-- A branch's field (tcField, e.g. 'Brname') by its id; tcDefault when there is none.
CREATE FUNCTION in_genbrchrfn(tcBrid varchar, tcField varchar, tcDefault varchar) RETURNS varchar
  LANGUAGE sql STABLE AS $$
  SELECT coalesce((SELECT CASE upper(tcField) WHEN 'BRNAME' THEN b.brname ELSE b.brcode END
                     FROM xbranch b WHERE b.brcode = tcBrid LIMIT 1), tcDefault) $$;
-- 1 when the branch is a sub-HO branch of the firm.
CREATE FUNCTION brmain_subsano(tcBrcode varchar, tcFirmnumber varchar) RETURNS numeric
  LANGUAGE sql STABLE AS $$
  SELECT coalesce(max(b.subho), 0) FROM xbranch b WHERE b.brcode = tcBrcode AND b.firmnumber = tcFirmnumber $$;
-- 1 when the user manages the branch.
CREATE FUNCTION brmain_useris_brmanager(tcBrcode varchar, tcUserid varchar) RETURNS numeric
  LANGUAGE sql STABLE AS $$
  SELECT CASE WHEN EXISTS (SELECT 1 FROM xbranch b WHERE b.brcode = tcBrcode AND b.brmanager = tcUserid) THEN 1 ELSE 0 END $$;
-- ISNULL(value, default): the first when it is not null (the database's own function, as SQL Server's).
CREATE FUNCTION isnull(tvValue anycompatible, tvDefault anycompatible) RETURNS anycompatible
  LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce(tvValue, tvDefault) $$;
