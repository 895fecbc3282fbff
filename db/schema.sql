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
  -- status, opening and contact details (Clientopening, Clientinactive, getBulkdealdetails, getSubbrokeragecheck)
  client_status     varchar(1) DEFAULT 'A',   -- A active, I inactive, C closed
  client_type       varchar(2),               -- I individual, C corporate, H HUF, N NRI, P pro, E error account
  account_opendate  date,
  closure_date      date,
  ucc_code          varchar(20),              -- the trading (UCC) code at the exchanges
  mobile_no         varchar(20),
  email_id          varchar(100),
  address1          varchar(100),
  address2          varchar(100),
  address3          varchar(100),
  city              varchar(50),
  state             varchar(50),
  pincode           varchar(10),
  country           varchar(50),
  phone_res         varchar(20),
  dob               date,
  gender            varchar(1),
  occupation        varchar(50),
  bank_name         varchar(100),
  bank_acno         varchar(30),
  ifsc_code         varchar(20),
  dp_id             varchar(8),
  dp_clientid       varchar(16),
  nominee_name      varchar(100),
  annual_income     numeric(15,2),            -- declared gross annual income
  premium           numeric(1) DEFAULT 0,     -- 1 for a premium client (Clientpiecomparision)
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

-- getIncomedtexprydetails: its work table, read only for its layout (WHERE 1=2: empty, so the history is read).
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
-- getIncomedtexprydetails: the income details a client declared and the date they lapse (EXPIRYDATE, a year on);
-- BRANCHNAME the client's branch, FAMILYNAME the branch its family is held at, DEAL_BRANCHNAME its dealer's branch
-- (branch names, what a "*" branch login's gcBranchcode holds). Earlier years' declarations move to the _HIST table.
CREATE TABLE incomedetails (
  firmnumber       varchar(10) NOT NULL,
  clientcode       varchar(20) NOT NULL,
  branchname       varchar(50),
  familycode       varchar(20),
  familyname       varchar(50),
  dealercode       varchar(20),
  deal_branchname  varchar(50),
  incomerange      varchar(5),
  incomeamount     numeric(15,2),
  declarationdate  date NOT NULL,
  expirydate       date NOT NULL
);
CREATE TABLE incomedetails_hist (LIKE incomedetails INCLUDING DEFAULTS);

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

-- ===== ValreniaTally: Tally export of bills, ledger vouchers and exchange money (issue 15) =====
-- The books' accounts and their Tally ledgers; HEAD_CODE is the column of the bill-wise export an account goes to.
CREATE TABLE account_master (
  firmnumber     varchar(10)  NOT NULL,
  account_code   varchar(20)  NOT NULL,
  account_name   varchar(100),
  tally_ledger   varchar(100),
  head_code      varchar(20),
  account_group  varchar(20),            -- BANK, CASH, CHARGES, EXCHANGE, CLEARING (bank), CUSTODIAN, BRANCH, ...
  branch_num     varchar(20),
  PRIMARY KEY (firmnumber, account_code)
);

-- Bills of a settlement to a client: segment CM (cash) or FO (derivatives); BILL_AMOUNT > 0 is due from the client.
CREATE TABLE bill_master (
  firmnumber     varchar(10)  NOT NULL,
  bill_no        varchar(20)  NOT NULL,
  bill_date      date,
  exchange_code  varchar(10),
  segment_code   varchar(10),
  settlement_no  varchar(20),
  client_code    varchar(20),
  branch_num     varchar(20),             -- the client's branch when billed
  bill_amount    numeric(15,2) DEFAULT 0,
  custodian      numeric(1)    DEFAULT 0,  -- 1: settled through the client's custodian
  pay_date       date,
  financial_year varchar(10),
  PRIMARY KEY (firmnumber, bill_no)
);

-- A bill's amounts by account (trade value, brokerage, taxes, charges): > 0 debit, < 0 credit to the account.
CREATE TABLE bill_charges (
  firmnumber     varchar(10)  NOT NULL,
  bill_no        varchar(20)  NOT NULL,
  account_code   varchar(20)  NOT NULL,
  amount         numeric(15,2) DEFAULT 0
);

-- Vouchers of the books (receipts, payments, journals), a row a ledger line; CLIENT_CODE set on a client's line.
CREATE TABLE voucher_details (
  firmnumber     varchar(10)  NOT NULL,
  voucher_type   varchar(10)  NOT NULL,   -- BR, BP, CR, CP, JV, CT; BL: a bill posted by the billing
  voucher_no     varchar(20)  NOT NULL,
  voucher_date   date,
  line_no        numeric(5),
  account_code   varchar(20),
  client_code    varchar(20),
  branch_num     varchar(20),
  dr_amount      numeric(15,2) DEFAULT 0,
  cr_amount      numeric(15,2) DEFAULT 0,
  cheque_no      varchar(20),
  bill_no        varchar(20),             -- the bill a receipt or payment is against
  narration      varchar(200)
);
-- getPaymentstopdetails: chit customers (tbl_customerdtl), their payment-stop dates (tbl_dates), users,
-- interest plans, dealers, loose codes and addresses.
CREATE TABLE tbl_customerdtl (
  cod_customerid varchar(20), cod_relationshipcode varchar(20), cod_loancatgcode varchar(20), cod_branch_code varchar(20),
  cod_dealerbranchcode varchar(20), cod_sbdealercd varchar(20), cod_firmnumber varchar(10), cod_brcode varchar(20),
  cod_chqueexistno varchar(20), cod_compgrpcode varchar(20), cod_superviserempid varchar(20), flg_statustype varchar(2),
  cod_departedempid varchar(20), cod_cusualempid varchar(20), flg_custactive varchar(1), cod_customeridref varchar(20),
  cod_acctnoref varchar(20), cod_bbcustcd varchar(20), cod_bbmembercd varchar(20), cod_custrefmembcode varchar(20),
  cod_introduceracctno varchar(20), cod_family varchar(20), cod_majcode varchar(20), cod_nmemstatuscode varchar(20),
  cod_sector varchar(20), cod_teamempid varchar(20), cod_chittylagreement varchar(20), cod_agentid varchar(20),
  cod_maturitypaymode varchar(20), cod_custpaygroup varchar(20), cod_ghoareacode varchar(20), cod_custarea varchar(20),
  cod_empgrpid varchar(20), cod_kalitype varchar(20), cod_kathabookid varchar(20), cod_kathacatgid varchar(20),
  cod_crossghono varchar(20), cod_crosstickno varchar(20), cod_customertype varchar(20), flg_isedited varchar(1),
  flg_externalcust varchar(1), flg_reflevel varchar(1), flg_approwardfrombranch varchar(1), flg_cashpaygencode varchar(1),
  num_applnumber numeric(12), flg_approvedstat varchar(1), flg_trasactionfrom varchar(1), cod_hmshumcode varchar(20),
  flg_hmshumflg varchar(1), flg_isdeferred varchar(1), flg_custagree varchar(1), dat_agrmntno date,
  dat_deferredtopaydate date, dat_kathastartmonth date, dat_ndemanddate date, flg_extchangeflg varchar(1),
  num_kathalastcontribno numeric(6), num_suspendedperiod numeric(6), cod_schemegroup varchar(20),
  dat_opendate date, dat_auction date, dat_awarded date, dat_initldeposit date, dat_demand date, dat_prevclosedate date,
  dat_maturitydate date, dat_lastpayment date, num_totalcustreferred numeric(6), num_totaldebtorreferred numeric(6),
  num_noofinstallmntremain numeric(6), num_chittylamt numeric(15,2), num_commission numeric(15,2),
  num_branchcommission numeric(15,2), num_netvalue numeric(15,2), num_pcvalue numeric(15,2), num_amtpaidestd numeric(15,2),
  num_amtpaidstd numeric(15,2), num_amtreceiptedstd numeric(15,2), num_amtreceiptedestd numeric(15,2),
  num_estdamt numeric(15,2), num_installmentamt numeric(15,2), num_inmtypaid numeric(15,2), num_dividendpig numeric(15,2),
  num_dividmpig numeric(15,2), num_rebatepig numeric(15,2), num_refundamt numeric(15,2), num_rebaterefunded numeric(15,2),
  num_returnpay numeric(15,2), num_pendingpay numeric(15,2), num_intpig numeric(15,2), num_pbonus numeric(15,2),
  num_mpbonus numeric(15,2), num_noofinstallmntpaid numeric(6), num_noofinstallmntrcvd numeric(6),
  num_predpaidamt numeric(15,2), num_fineamt numeric(15,2), num_dividamt numeric(15,2), num_excessint numeric(15,2),
  num_totalamt numeric(15,2), num_initialdeposit numeric(15,2), num_noofinstallmnttotal numeric(6),
  num_amtreceived numeric(15,2), num_bonusamt numeric(15,2), num_dividamtpaystop numeric(15,2), num_extcharges numeric(15,2),
  num_graceperiod numeric(6), num_grouprefno numeric(12), num_interest numeric(15,2), num_intamtpaidtilldate numeric(15,2),
  num_interestbalance numeric(15,2), num_kathatotalcontribamt numeric(15,2), num_katiacommission numeric(15,2),
  num_noofinstallmntmissed numeric(6), num_paydepositint numeric(15,2), num_networth numeric(15,2), num_tpp numeric(15,2),
  num_reserved numeric(15,2), dat_paiddate date, num_maturepayamt numeric(15,2), bytea_winphoto bytea,
  flg_agrmntchanged varchar(1)
);
CREATE TABLE tbl_dates (
  cod_customerid  varchar(20),
  dat_datevalue   date,
  cod_userid      varchar(30),
  num_planid      numeric(6)
);
CREATE TABLE tbl_usermst (
  cod_userid     varchar(30),
  cod_usergroup  varchar(20)
);
CREATE TABLE tbl_interestdtl (
  cod_userid  varchar(30),
  num_planid  numeric(6),
  plancash    numeric(15,2),
  plangold    numeric(15,2)
);
CREATE TABLE tbl_dealermst (
  cod_sbdealercd  varchar(20),
  nam_dealername  varchar(100)
);
CREATE TABLE tbl_mismst (
  cod_loosecode  varchar(20),
  cod_loosedesc  varchar(100)
);
CREATE TABLE tbl_address (
  cod_customerid    varchar(20),
  nam_customername  varchar(100),
  flg_mailflg       varchar(1)
);

-- getClientDPIDCreation: the policies' premium rows (prpw_clientdpid_prem_nch), the branches of a sub-HO user
-- (prpo_branch_ho) and the premium and "insight USA" functions of schemas prem and iiudtg.
CREATE TABLE prpw_clientdpid_prem_nch (
  firmnumber                   varchar(10),
  branchid                     varchar(20),
  branchfamilycode             varchar(20),
  branchsubfamilycode          varchar(20),
  dealerlevel1branchcode       varchar(20),
  dealerlevel2branchcode       varchar(20),
  teamleaderbranchcode         varchar(20),
  dealerorintrobranchcode      varchar(20),
  relationshipbranchcode       varchar(20),
  policyno                     varchar(30),
  policyholdercode             varchar(20),
  trans_date                   date,
  authorised                   varchar(1),
  statuscode                   numeric(2),
  unissuedpeday                numeric(1) DEFAULT 0,
  revision_reserve_transcode   varchar(20),
  updateviatrans               varchar(20),
  premiuminsamount             numeric(15,2) DEFAULT 0,
  premiumincentrate            numeric(7,3) DEFAULT 0,
  reinsurancecalculatedamount  numeric(15,2) DEFAULT 0,
  freeservicesamount           numeric(15,2) DEFAULT 0,
  withdrawalsamount            numeric(15,2) DEFAULT 0,
  otherexpensesamount          numeric(15,2),
  maturityindate               date,
  declardate                   date,
  period_day                   numeric(6),
  policytypeid                 numeric(6),
  policytypeindate             date,
  basedproductid               numeric(6),
  commonbranchid               varchar(20),
  intermediaryid               varchar(20),
  callingfrom                  varchar(20),
  packagetype                  varchar(20),
  perapyrcod                   varchar(10),
  broadclass                   varchar(10),
  proposer_cntry_code1         varchar(10)
);
CREATE TABLE prpo_branch_ho (
  firmnumber   varchar(10),
  userid       varchar(30),
  user_serial  numeric(10)
);
CREATE SCHEMA IF NOT EXISTS prem;
-- The policy's premium for the DPID: the insured premium with its incentive, less reinsurance, free services
-- and withdrawals; nothing for a cancelled policy (status 6) or one not yet in force at the transaction date.
CREATE FUNCTION prem.utiwget_clientdpidprem(tnPremium numeric, tnIncentrate numeric, tnReinsurance numeric, tnFreeservices numeric,
    tnWithdrawals numeric, tdMaturityin timestamp, tdDeclar timestamp, tdTrans timestamp, tnPeriodday numeric, tnStatus numeric,
    tnPolicytype numeric, tdPolicytypein timestamp) RETURNS numeric
  LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN tnStatus = 6 OR (tdPolicytypein IS NOT NULL AND tdPolicytypein > tdTrans) THEN 0
              ELSE round(coalesce(tnPremium, 0) * (1 + coalesce(tnIncentrate, 0) / 100)
                         - coalesce(tnReinsurance, 0) - coalesce(tnFreeservices, 0) - coalesce(tnWithdrawals, 0), 2) END $$;
-- The same for a (non-cash) channel: the product, branch and intermediary do not change it; tnMode 1 gives
-- the premium per day of the policy's period.
CREATE FUNCTION prem.utiwget_clientdpidprem_nch(tnPremium numeric, tnIncentrate numeric, tnReinsurance numeric, tnFreeservices numeric,
    tnWithdrawals numeric, tdMaturityin timestamp, tdDeclar timestamp, tdTrans timestamp, tnPeriodday numeric, tnStatus numeric,
    tnPolicytype numeric, tdPolicytypein timestamp, tnProduct numeric, tcBranch varchar, tcIntermediary varchar,
    tnMode numeric, tcSpare1 varchar, tcSpare2 varchar) RETURNS numeric
  LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN tnMode = 1 AND coalesce(tnPeriodday, 0) > 0
              THEN round(prem.utiwget_clientdpidprem(tnPremium, tnIncentrate, tnReinsurance, tnFreeservices, tnWithdrawals,
                         tdMaturityin, tdDeclar, tdTrans, tnPeriodday, tnStatus, tnPolicytype, tdPolicytypein) / tnPeriodday, 2)
              ELSE prem.utiwget_clientdpidprem(tnPremium, tnIncentrate, tnReinsurance, tnFreeservices, tnWithdrawals,
                         tdMaturityin, tdDeclar, tdTrans, tnPeriodday, tnStatus, tnPolicytype, tdPolicytypein) END $$;
CREATE SCHEMA IF NOT EXISTS iiudtg;
-- 'Y' when an authorised policy's proposer is in the USA, else 'N'.
CREATE FUNCTION iiudtg.func_insight_usa_status(tcAuthorised varchar, tnStatus numeric, tcCallingfrom varchar, tcPackagetype varchar,
    tcPolicyno varchar, tcPolicyholder varchar, tcPerapyrcod varchar, tcBroadclass varchar, tcCountry varchar) RETURNS varchar
  LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN tcAuthorised = 'Y' AND upper(coalesce(tcCountry, '')) IN ('US', 'USA') THEN 'Y' ELSE 'N' END $$;

-- getFinEarlypayindetails / getEarlypayindetails: NSE cash trades (info and confirmations), the ledger,
-- the clients' scrip master and the sub-brokers (branches).
CREATE TABLE nsecashtradeinfo (
  firmnumber    varchar(10),
  netnumber     varchar(20),
  contractno    varchar(20),
  markerate     varchar(10),
  nametype      varchar(10),
  clearingbank  varchar(20),
  deleted       varchar(1) DEFAULT 'N'
);
CREATE TABLE nsecashtradeconf (
  firmnumber     varchar(10),
  netnumber      varchar(20),
  contractno     varchar(20),
  markerate      varchar(10),
  nametype       varchar(10),
  name6          varchar(10),
  namecode       varchar(20),
  exchangecode   varchar(5),
  tradeaccno     varchar(20),
  tradedate      date,
  payin          date,
  netsettval     numeric(15,2) DEFAULT 0,
  deliverychgs   numeric(15,2) DEFAULT 0,
  netobligation  numeric(15,2) DEFAULT 0,
  totalcharges   numeric(15,2) DEFAULT 0,
  deleted        varchar(1) DEFAULT 'N',
  isdate         varchar(8) DEFAULT '00010101',
  amendflag      varchar(1) DEFAULT 'N',
  markettype     varchar(1),
  settlement     varchar(10),
  nmanual        varchar(1)
);
CREATE TABLE ledger (
  firmnumber      varchar(10),
  tradeaccno      varchar(20),
  accountcode     varchar(10),
  billtype        numeric(2),
  ctradedate      date,
  ledgerbalance   numeric(15,2)
);
CREATE TABLE scripmaster (
  firmnumber    varchar(10),
  tradeaccno    varchar(20),
  scode         varchar(20),
  branchcode    varchar(20),
  name          varchar(100),
  family        varchar(20),
  subfamily     varchar(20),
  relationship  varchar(20),
  dealer        varchar(20),
  introducer    varchar(20),
  clearingbank  varchar(20),
  teamleader    varchar(20),
  sebicode      varchar(20),
  mobile        varchar(20)
);
CREATE TABLE subbrokers (
  firmnumber  varchar(10),
  scode       varchar(20),
  branchcode  varchar(20),
  name        varchar(100),
  -- the sub-broker's registration and brokerage share (getSubbrokeragecheck)
  regn_no        varchar(30),
  regn_validupto date,
  pan_no         varchar(10),
  sharing_pct    numeric(6,2),
  status         varchar(1) DEFAULT 'A'
);
-- TO_DATE of a value that is already a date (Oracle converts it to text and back): the date itself.
CREATE OR REPLACE FUNCTION to_date(tdValue timestamp, tcFormat text) RETURNS oracle.date
  LANGUAGE sql IMMUTABLE AS $$ SELECT tdValue::oracle.date $$;

-- ===== ApdetailsExport, CtclExport, CopyFiletoServer (issue 6) =====
-- The firm's record (ApdetailsExport reads its agency code).
CREATE TABLE lsfirm (
  firmnumber             varchar(10) PRIMARY KEY,
  firmname               varchar(100),
  agencycodeforapexport  varchar(20)
);

-- CTCL machine claims: the claims to export (CTCLIM) and the claim master they update (CMCLIM).
CREATE TABLE ctclim (
  cvfirm             varchar(10) NOT NULL,
  cvmachineclaimid   varchar(30) NOT NULL,
  cvuniquesysdate    varchar(30) NOT NULL,
  cdreceiptdatetime  date,
  cvauthorisedby     varchar(30),
  cvamendedby        varchar(30),
  cvmachinemodel     varchar(30),
  cvrouterno         varchar(30),
  cvdealer           varchar(30),
  cvstatus           varchar(1) DEFAULT 'N'
);
CREATE TABLE cmclim (
  cvfirm                 varchar(10) NOT NULL,
  cvmodulename           varchar(20),
  cvmachineclaimid       varchar(30) NOT NULL,
  cvuniquesysdate        varchar(30) NOT NULL,
  cdreceiptdatetime      date,
  cvauthorisedby         varchar(30),
  cvamendedby            varchar(30),
  cvmachineno            varchar(30),
  cvcontractno           varchar(30),
  cvmachinemodel         varchar(30),
  cvrouterno             varchar(30),
  cvdealer               varchar(30),
  cdpaymentdate          date,
  clclaimstatus          varchar(10),
  cvcomments             varchar(200),
  cdmachineclaimid       varchar(30),
  cvcontacttel           varchar(20),
  ctreportingtime        varchar(10),
  ctmachineclaimidtime   varchar(10),
  ctarrivaltime          varchar(10),
  ctcalculationtime      varchar(10),
  ctcompletiontime       varchar(10),
  cvdealerprice          numeric(15,2),
  cvinsurancenumber      varchar(30),
  cvauthorisedcenterid   varchar(20),
  cdauthoriseddate       date,
  cvauthorisedtime       varchar(10),
  cvauthorisedusername   varchar(30),
  cvauthorisedsysdate    varchar(30),
  cdamendeddate          date,
  cvamendedcenterid      varchar(20),
  cvamendedtime          varchar(10),
  cvstatus               varchar(1) DEFAULT 'N',
  cvamendedusername      varchar(30),
  cvamendedsysdate       varchar(30),
  cvresponsiblecenterid  varchar(20),
  cvuniquecenterid       varchar(20),
  cvuniqueusername       varchar(30),
  cvuniquetime           varchar(10),
  cluniquedate           date,
  cvauthorisationstatus  varchar(10),
  cvfloorno              varchar(10),
  cvappanual             varchar(10),
  cvreceiptno            varchar(30),
  cvpayee                varchar(100)
);

-- The stock files copied from the branches (br_process.br_stockfilecopy loads them, one row a line).
CREATE SCHEMA IF NOT EXISTS br_process;
CREATE TABLE br_stockfile (
  firmnumber      varchar(10) NOT NULL,
  financial_year  varchar(9)  NOT NULL,
  exchange_code   varchar(4)  NOT NULL,
  booktype        varchar(15),
  booktype_code   varchar(2)  NOT NULL,
  settlement      numeric(9)  NOT NULL,
  filename        varchar(100),
  line_no         numeric(9),
  record_type     varchar(10),
  branch_code     varchar(20),
  isin_code       varchar(20),
  quantity        numeric(18,3),
  line_text       varchar(4000),
  created_date    date DEFAULT sysdate()
);
-- Reads the file lcFilename from the folder lcOracledmpdir (where Serverfileupload put it) and replaces the
-- settlement's stock lines with its lines ('|'-separated: record type, ..., branch 5th, ISIN 8th, quantity 15th).
CREATE OR REPLACE PROCEDURE br_process.br_stockfilecopy(lcFirmnumber varchar, lcFincyear varchar, lcExchcode varchar,
    lcBooktype varchar, lcBookcode varchar, lnSettlement integer, lcFilename varchar, lcOracledmpdir varchar)
LANGUAGE plpgsql AS $$
DECLARE
  lcLine text;
  lnLine integer := 0;
BEGIN
  DELETE FROM br_stockfile WHERE firmnumber = trim(lcFirmnumber) AND financial_year = trim(lcFincyear)
     AND exchange_code = trim(lcExchcode) AND booktype_code = trim(lcBookcode) AND settlement = lnSettlement;
  FOR lcLine IN SELECT regexp_split_to_table(pg_read_file(rtrim(trim(lcOracledmpdir), '/') || '/' || trim(lcFilename)), E'\r?\n') LOOP
    CONTINUE WHEN trim(lcLine) = '';
    lnLine := lnLine + 1;
    INSERT INTO br_stockfile (firmnumber, financial_year, exchange_code, booktype, booktype_code, settlement, filename, line_no,
                              record_type, branch_code, isin_code, quantity, line_text)
    VALUES (trim(lcFirmnumber), trim(lcFincyear), trim(lcExchcode), trim(lcBooktype), trim(lcBookcode), lnSettlement, trim(lcFilename), lnLine,
            split_part(lcLine, '|', 1), split_part(lcLine, '|', 5), split_part(lcLine, '|', 8),
            CASE WHEN split_part(lcLine, '|', 15) ~ '^-?[0-9.]+$' THEN split_part(lcLine, '|', 15)::numeric END, lcLine);
  END LOOP;
END $$;

-- ===== UpdatePoaMarginshortfall, OTPNonConfSqOffsave, impMTFvalfactor, getPledgeExecutiondt, getreferral (issue 5) =====
-- Oracle's TO_DATE of a DATE without a format: the date goes to text by the default format DD-MON-RR and
-- back, which keeps the day.
CREATE OR REPLACE FUNCTION oracle.to_date(oracle.date) RETURNS oracle.date
  LANGUAGE sql IMMUTABLE AS $$ SELECT date_trunc('day', $1)::oracle.date $$;

-- The stock exchange code of each exchange operation (Ldcommon.getStockexchangecode).
CREATE TABLE stock_exchange_code (
  firmnumber           varchar(10) NOT NULL,
  exchange_operation   varchar(20) NOT NULL,
  stock_exchange_code  varchar(10) NOT NULL,
  PRIMARY KEY (firmnumber, exchange_operation)
);

-- Margin shortfall and haircut per trading account and day, from the POA margin file.
CREATE SEQUENCE cmdv_tms_marginshortfall_seq;
CREATE TABLE cmdv_tms_marginshortfall (
  tms_id                   numeric(12) PRIMARY KEY,
  akshar_tradeac_no        varchar(20) NOT NULL,
  akshar_trans_date        date NOT NULL,
  tms_haircut_value        numeric(18,2),
  tms_marginshortfall_amt  numeric(18,2),
  akshar_firm_number       numeric(5) NOT NULL,
  created_by               varchar(30),
  created_date             date,
  last_updated_by          varchar(30),
  CONSTRAINT ak_cmdv_tms_marginshortfall UNIQUE (akshar_tradeac_no, akshar_trans_date, akshar_firm_number)
);

-- MTF value factors (the flag padt_orgnsllr marks a fresh upload).
CREATE TABLE mtf_factor_mst (
  padt_orgnsllr        numeric(1) DEFAULT 0,
  padt_upload_update   date,
  firm_number          numeric(5),
  mtfvaluefactor       varchar(20),
  mtfvaluefactorseqno  numeric(12,4)
);

-- Loan types and their other parameters (getPledgeExecutiondt: PLEDGE_EXECUTE_DT, FIELD5 years, FIELD6 a date).
CREATE SCHEMA IF NOT EXISTS firmlakh;
CREATE TABLE firmlakh.loantypemaster (
  firm_number    varchar(10) NOT NULL,
  financialyear  varchar(9)  NOT NULL,
  loantypecode   varchar(10) NOT NULL,
  assetcode      varchar(10) NOT NULL,
  description    varchar(100)
);
CREATE TABLE firmlakh.others (
  parent_code  varchar(10),
  child_code   varchar(10),
  value_type   varchar(30),
  field5       varchar(20),
  field6       varchar(20)
);

-- Leads and clients (personalinfo), their branches (customerreference) and statuses (customerstatus).
CREATE SCHEMA IF NOT EXISTS firmsaas;
CREATE TABLE firmsaas.customerreference (code varchar(20) PRIMARY KEY, name varchar(100));
CREATE TABLE firmsaas.customerstatus (code varchar(10) PRIMARY KEY, description varchar(50), isclient numeric(1) DEFAULT 0);
CREATE TABLE personalinfo (
  firm_number       numeric(5)  NOT NULL,
  code              varchar(20) NOT NULL,
  clientname        varchar(100),
  fatherspousename  varchar(100),
  proprietorship    varchar(1),
  branch_code       varchar(20),
  referralcode      varchar(20),
  referalstartdate  date,
  lmscode           varchar(1) DEFAULT 'N',
  dormantstatus     varchar(1) DEFAULT 'N',
  isactive          numeric(1) DEFAULT 1,
  custstatus        varchar(10),
  PRIMARY KEY (firm_number, code)
);

-- ===== Clientopening, Clientinactive (issue 10); getSubbrokeragecheck, getBulkdealdetails (issue 16) =====
-- Names of the client's hierarchy: BR branch, FM family, SF sub-family, DL dealer, TL team leader,
-- IN introducer, RM relationship manager, SB sub-broker (RG region, its PARENT_CODE the zone).
CREATE TABLE hierarchy_master (
  firmnumber      varchar(10) NOT NULL,
  hierarchy_type  varchar(2)  NOT NULL,
  hierarchy_code  varchar(20) NOT NULL,
  hierarchy_name  varchar(100),
  parent_code     varchar(20),
  state_code      varchar(10),              -- a branch's state (GST, generalcharge)
  headoffice      numeric(1) DEFAULT 0,     -- 1 on the firm's head-office branch (generalcharge)
  PRIMARY KEY (firmnumber, hierarchy_type, hierarchy_code)
);
-- FN_HIERNAME(firm, type, code): the name of a hierarchy code ('' when the code is unknown).
CREATE FUNCTION fn_hiername(tcFirmnumber varchar, tcType varchar, tcCode varchar) RETURNS varchar
  LANGUAGE sql STABLE AS $$
  SELECT COALESCE((SELECT hierarchy_name::varchar FROM hierarchy_master
                    WHERE firmnumber = tcFirmnumber AND hierarchy_type = tcType AND hierarchy_code = tcCode), ''::varchar) $$;

-- Trades: cash segment and derivatives. SQUAREOFF = 1 marks an intraday squared-off trade (net zero for the day).
-- TRADE_NO tells two trades of the same values apart, as a trade book's trade number does (one series for all).
CREATE SEQUENCE trade_no_seq;
CREATE TABLE cash_trades (
  firmnumber     varchar(10) NOT NULL,
  exchange_code  varchar(10) NOT NULL,
  settlement_no  varchar(20),
  trade_date     date NOT NULL,
  client_code    varchar(20) NOT NULL,
  branchcode     varchar(20),
  scrip_code     varchar(20) NOT NULL,
  buy_sell       varchar(1) NOT NULL,
  quantity       numeric(15) DEFAULT 0,
  rate           numeric(15,4) DEFAULT 0,
  trade_value    numeric(18,2) DEFAULT 0,
  squareoff      numeric(1) DEFAULT 0,
  trade_no       numeric(15) DEFAULT nextval('trade_no_seq')
);
CREATE TABLE fo_trades (
  firmnumber     varchar(10) NOT NULL,
  exchange_code  varchar(10) NOT NULL,
  trade_date     date NOT NULL,
  client_code    varchar(20) NOT NULL,
  branchcode     varchar(20),
  contract_code  varchar(40) NOT NULL,
  buy_sell       varchar(1) NOT NULL,
  quantity       numeric(15) DEFAULT 0,
  rate           numeric(15,4) DEFAULT 0,
  trade_value    numeric(18,2) DEFAULT 0,
  squareoff      numeric(1) DEFAULT 0,
  trade_no       numeric(15) DEFAULT nextval('trade_no_seq')
);
-- The trades as the client reports join them to CLIENT_MASTER A (alias C cash, F derivatives): the client's
-- code as TRADEACCNO and the branch as BRANCH_NUM, so that the client master's CLIENT_CODE stays unambiguous.
CREATE VIEW cash_tradebook AS
  SELECT firmnumber, exchange_code, settlement_no, trade_date, client_code AS tradeaccno, branchcode AS branch_num,
         scrip_code, buy_sell, quantity, rate, trade_value, squareoff FROM cash_trades;
CREATE VIEW fo_tradebook AS
  SELECT firmnumber, exchange_code, trade_date, client_code AS tradeaccno, branchcode AS branch_num,
         contract_code, buy_sell, quantity, rate, trade_value, squareoff FROM fo_trades;
-- Listed securities: the listed (issued) shares decide a bulk deal (0.5% of them, or the percentage asked).
CREATE TABLE security_master (
  exchange_code  varchar(10) NOT NULL,
  scrip_code     varchar(20) NOT NULL,
  scrip_name     varchar(100),
  isin           varchar(12),
  listed_shares  numeric(18),
  PRIMARY KEY (exchange_code, scrip_code)
);

-- The firm's SMS gateway for each message (ACTION_CODE, e.g. ACOPEN for a new account) and financial year:
-- PROCESSID picks the gateway; ACTION_QUERY_1 is the message, #1 #2 #3 its place-holders.
CREATE TABLE sms_setup (
  firmnumber      varchar(10) NOT NULL,
  financialyear   varchar(9)  NOT NULL,
  action_code     varchar(20) NOT NULL,
  processid       numeric(3)  DEFAULT 1,
  sms_url         varchar(300),
  sms_userid      varchar(50),
  sms_password    varchar(50),
  sender_id       varchar(20),
  action_query_1  varchar(1000),
  active          numeric(1) DEFAULT 1
);

-- A client's brokerage in a segment (CM cash, FO, CD, CO ...) as a percentage of the turnover, and the sub-broker's
-- share of it (percent); the sub-broker's own agreed share is SUBBROKERS.SHARING_PCT.
CREATE TABLE client_brokerage_slab (
  firmnumber     varchar(10) NOT NULL,
  client_code    varchar(20) NOT NULL,
  segment        varchar(5)  NOT NULL,
  brokerage_pct  numeric(8,4),
  subbroker_pct  numeric(6,2),
  PRIMARY KEY (firmnumber, client_code, segment)
);
-- getSubbrokeragecheck: each client with its sub-broker and, a row a segment, its brokerage and the share.
CREATE VIEW client_subbrokerage AS
  SELECT a.firmnumber, a.client_code, a.client_name, a.branch_num, a.family_code, a.subfamily_code, a.dealer_code,
         a.prev_dealer_code, a.cur_dealer_code, a.team_leader, a.introducer_code, a.relationship_id, a.subbrokerage_id,
         a.client_status, sb.branchcode AS subbroker_branch, sb.name AS subbroker_name, sb.status AS subbroker_status,
         sb.regn_no, sb.regn_validupto, sb.sharing_pct, cb.segment, cb.brokerage_pct, cb.subbroker_pct
    FROM client_master a
    LEFT JOIN subbrokers sb ON sb.firmnumber = a.firmnumber AND sb.scode = a.subbrokerage_id
    LEFT JOIN client_brokerage_slab cb ON cb.firmnumber = a.firmnumber AND cb.client_code = a.client_code;

-- ===== getIpvDetails, UpdateIpvDetails, getIPVDocumnetdownload, CkycStatusUpdate (issue 4) =====
-- getIpvDetails: the clients' agreements (alias A) and their registration (alias AX); an agreement
-- waits for the in-person verification (IPV) that KRA_AWL_IPV records.
CREATE TABLE client_agreement (
  firm_number       varchar(10) NOT NULL,
  cr_code           varchar(10) NOT NULL,
  agreement_number  varchar(20) NOT NULL,
  agreement_date    date,
  agreement_status  varchar(2),            -- 00 pending, 01 approved, 02 rejected
  agreement_type    varchar(10),           -- NEW, MODIFY
  deleted_flag      char(1) DEFAULT 'N'
);
CREATE TABLE client_registration (
  firm_number               varchar(10) NOT NULL,
  cr_code                   varchar(10) NOT NULL,
  cr_name                   varchar(100),
  cr_pan                    varchar(10),
  cr_mobile                 varchar(20),
  cr_email                  varchar(100),
  cr_branch_code            varchar(20),
  cr_allotment_branch_code  varchar(20),
  cr_sub_family_code        varchar(20),
  cr_intro_code             varchar(20),
  dn_distcode               varchar(20),
  dn_sub_dist_code          varchar(20)
);
-- KRA records of a client (code padded to 10 in SLCD_GLSL_CLCD / BROKERCLIENTCODE, as the IPV screen keys them).
CREATE TABLE kra_awl_ipv (
  firm_number           varchar(10),
  slcd_glsl_clcd        char(10) NOT NULL,
  ipv_entrydate         date,
  ipv_name              varchar(100),        -- who did the in-person verification
  ipv_place             varchar(50),
  ipv_yn                char(1) DEFAULT 'N',
  ipv_checkername       varchar(50),
  ipv_checkerremarks    varchar(200),
  ipv_checkerdate       date,
  ipv_checkeripaddress  varchar(40),
  ipv_status            varchar(2)           -- 01 approved, 02 rejected; null until checked
);
CREATE TABLE kra_upload (
  firm_number       varchar(10),
  brokerclientcode  char(10) NOT NULL,
  ipv_flag          char(1) DEFAULT 'N',
  ipv_date          date,
  upload_status     char(1) DEFAULT 'N'      -- N new, P ready to upload to the KRA
);
CREATE TABLE kra_awl_clientproof (
  dpai_dpid             varchar(10),
  slcd_glsl_clcd        char(10) NOT NULL,
  clpf_proofofidentity  varchar(10),
  clpf_proofofaddress   varchar(10),
  clpf_proofofage       varchar(50),
  clpf_ipv_flag         char(1) DEFAULT 'N',
  clpf_ipv_date         date,
  clpf_modifieddate     date
);
CREATE TABLE kra_advnbi (
  firm_number                  varchar(10),
  slcd_glsl_clcd               char(10) NOT NULL,
  advnb_fathersousename        varchar(100),
  advnb_mothername             varchar(100),
  advnb_resdstatuscode         varchar(5),
  advnb_riskcategory           varchar(5),
  advnb_permaddresstypeflag    varchar(5),
  advnb_corresaddresstypeflag  varchar(5),
  advnb_declarationdate        date,
  advnb_declarationplace       varchar(50),
  advnb_fhfhckycresponserefno  varchar(30)
);
-- The annual income a client declared, by financial year (UpdateIpvDetails keeps it).
CREATE TABLE kra_client_income (
  slcd_glsl_clcd  char(10) NOT NULL,
  client_code     varchar(10) NOT NULL,
  firm_number     varchar(10) NOT NULL,
  fin_year        varchar(4)  NOT NULL,
  annual_income     numeric(15),
  resdstatuscode    varchar(5),
  riskcategory      varchar(5),
  declarationdate   date,
  declarationplace  varchar(50),
  fathersousename   varchar(100),
  mothername        varchar(100),
  entry_date        date,
  modified_date     date
);
-- Income ranges: the KRA code and the depository's (NDSL) code of a range; OCCUPATION_CODE '*' for every
-- occupation, else the ranges of that occupation come first.
CREATE TABLE kra_income_range (
  range_code       varchar(5),
  ndsl_range_code  varchar(5),
  min_income       numeric(15),
  max_income       numeric(15),
  occupation_code  varchar(10) DEFAULT '*',
  active           char(1) DEFAULT 'Y'
);
-- The depository's client master: online (DMAT_CMF_ONLINE) and back office (DMAT_CMF).
CREATE TABLE dmat_cmf_online (
  dpcm_dpai_dpid            varchar(10),
  slcd_glsl_clcd            char(10) NOT NULL,
  dpcm_income               varchar(5),
  dpcm_resi_status          varchar(5),
  dpcm_mother_name          varchar(100),
  dpcm_annual_income        varchar(5),
  dpcm_father_name          varchar(100),
  dpcm_gender               char(1),
  dpcm_maritalstatus        char(1),
  dpcm_account_type         varchar(5),
  dpcm_corresadd_typecd     varchar(5),
  dpcm_permanentadd_typecd  varchar(5),
  dpcm_risk_cat             varchar(5),
  dpcm_piis_plce            varchar(50),
  dpcm_piis_date            date,
  fhckyc_response_refno     varchar(30),
  dpcm_ipv_flag             char(1) DEFAULT 'N',
  dpcm_ipv_date             date,
  dpcm_kyc_status           varchar(2),
  dpcm_status               char(1) DEFAULT 'A'
);
CREATE TABLE dmat_cmf (
  dpcm_dpai_dpid     varchar(10),
  slcd_glsl_clcd     char(10) NOT NULL,
  dpcm_ipv_flag      char(1) DEFAULT 'N',
  dpcm_ipv_date      date,
  dpcm_modifiedby    varchar(30),
  dpcm_modifieddate  date
);

-- getIPVDocumnetdownload: the documents a client's request carried.
CREATE TABLE dtodptransextdata (
  firmnumber  varchar(10) NOT NULL,
  clientcode  varchar(20) NOT NULL,
  rqstdate    date NOT NULL,
  status      varchar(2),
  pancopy     bytea,
  photocopy   bytea,
  videoclip   bytea,
  proof1      bytea,
  proof2      bytea
);

-- CkycStatusUpdate: the policies in force (INLIFE; LRETAILLIFE the 10-character policy number the CKYC
-- files carry), the policy master it updates (KRETAILLIFE the policy), and the rejected lines (schema MSC).
CREATE TABLE inlife (
  cfirmnumber   varchar(10),
  lretaillife   char(10) NOT NULL,
  age           numeric(3),
  cover         numeric(15,2),
  target        numeric(15,2),
  rider         varchar(10),
  medicalsum    numeric(15,2),
  ageproof      varchar(10),
  riderprem     numeric(15,2),
  class         varchar(10),
  premtype      varchar(10),
  rcd           date,
  medical_date  date,
  modalprem     numeric(15,2),
  installprem   numeric(15,2),
  osector       varchar(10),
  plancode      varchar(10),
  pta           numeric(5),
  pptr          numeric(5),
  sparec3       varchar(20),
  sparec5       varchar(20),
  sparec1       varchar(20),
  sparec2       varchar(20),
  pwvr          varchar(5),
  pwop          varchar(5),
  pdab          varchar(5),
  nop           numeric(5)
);
CREATE TABLE policytypemaster (
  cfirmnumber         varchar(10),
  kretaillife         char(12) NOT NULL,
  ckycrefno           char(10),
  kycrefno            char(10),
  dnewkycrefrecvd     date,
  ncersaedcode        numeric(5),
  nstatuscsbt         numeric(5),
  dstatusckyc         date,
  nstatusckyc         numeric(5),
  nrectype            numeric(5),
  cnamekeystaffretu1  varchar(30),
  medb                date,
  musername           varchar(30)
);
CREATE SCHEMA IF NOT EXISTS msc;
CREATE TABLE msc.csbt_reject_policymaster (
  cpolicyno         varchar(30),
  crejectionreason  varchar(200),
  dcreateddate      date
);

-- ===== getpoanonpoastock, updatepoanonpoastock (issue 5) =====
-- Clients' stock lines held under a POA (POA_STOCK) or without one (NONPOA_STOCK), as imported from the POA files.
CREATE TABLE poa_stock (
  firmnumber    varchar(10) NOT NULL,
  client_code   char(10)    NOT NULL,
  orderref      char(12),
  dpid          char(10),
  dp_clientid   char(10),
  isin_code     char(12)    NOT NULL,
  trandate      date        NOT NULL,
  quantity      numeric(15,3) DEFAULT 0,
  rate          numeric(15,4) DEFAULT 0,
  rate_bf       numeric(15,4) DEFAULT 0,
  haircut_per   numeric(5)    DEFAULT 0,
  haircut_amt   numeric(18,2) DEFAULT 0,
  net_value     numeric(18,2) DEFAULT 0,
  stock_type    varchar(10),
  created_by    varchar(30),
  created_date  date,
  updated_by    varchar(30),
  updated_date  date
);
CREATE TABLE nonpoa_stock (LIKE poa_stock INCLUDING DEFAULTS);
-- Stock lines already picked up for audit (POAFLAG Y: POA stock, D: non-POA stock).
CREATE TABLE poa_stock_audit (
  poaflag       varchar(1)  NOT NULL,
  firmnumber    varchar(10) NOT NULL,
  client_code   char(10)    NOT NULL,
  isin_code     char(12)    NOT NULL,
  trandate      date        NOT NULL,
  orderref      char(12),
  audited_by    varchar(30),
  audited_date  date
);
-- Branches and their groups (a sub-HO login's merge filter on families, dealers, team leaders, introducers, managers).
CREATE TABLE t_branch (
  branchcode           varchar(20) PRIMARY KEY,
  branchname           varchar(100),
  familycode           varchar(20),
  subfamilycode        varchar(20),
  dealercode           varchar(20),
  currentdealercode    varchar(20),
  teamleadercode       varchar(20),
  introducercode       varchar(20),
  relationshipmgrcode  varchar(20)
);

-- ===== FetchItrAisData, UpdateValuationRange (issue 6) =====
-- Entries of the clients' Annual Information Statements (SFT-017/018 purchase/sale of securities, TDS-194 dividend,
-- TDS-194A interest), by PAN, and the AIS downloads (one a PAN; OPTED_OUT Y keeps the PAN out of the ITR data).
CREATE TABLE itr_ais_data (
  firmnumber        varchar(10) NOT NULL,
  pan_no            varchar(10) NOT NULL,
  information_code  varchar(10) NOT NULL,
  transaction_date  date NOT NULL,
  amount            numeric(18,2),
  tds_amount        numeric(18,2),
  feedback          varchar(200),
  status            varchar(1) DEFAULT 'A'
);
CREATE TABLE itr_ais_download (
  firmnumber       varchar(10) NOT NULL,
  pan_no           varchar(10) NOT NULL,
  assessment_year  varchar(9),
  download_date    date,
  opted_out        varchar(1) DEFAULT 'N',
  PRIMARY KEY (firmnumber, pan_no)
);
-- The firm's valuation ranges and the IFA rate of each (from the Ldiclientmaster_Valuationrange XML file).
CREATE TABLE tbl_ldiclientmaster_valuationrange (
  firmnumber    varchar(10) NOT NULL,
  lbound        numeric(18,2) NOT NULL,
  ubound        numeric(18,2) NOT NULL,
  ifarate       numeric(9,4),
  created_by    varchar(30),
  created_date  date,
  updated_by    varchar(30),
  updated_date  date
);

-- ===== Clientpiecomparision, Clientjobdelvolcomparision (issue 9); TradingStatistics, Simplybuysell, generalcharge (issue 13) =====
-- The client hierarchy of these reports is HIERARCHY_MASTER joined once per level: BR branch (A.BRANCH_NUM),
-- RG its region (BR.PARENT_CODE), ZN the region's zone, SB sub-broker, HB the firm's head-office branch,
-- FM/SF/DL/PD/CD/TL/IT/RM the client's family, sub-family, dealer, previous and current dealer, team leader,
-- introducer and relationship manager, FG/SG/DM/TM/RH the parents of FM, SF, DL, TL and RM.
-- Trades moved out of CASH_TRADES / FO_TRADES after the year's close (TradingStatistics reads both).
CREATE TABLE cash_trades_hist (LIKE cash_trades INCLUDING DEFAULTS);
CREATE TABLE fo_trades_hist (LIKE fo_trades INCLUDING DEFAULTS);
-- Clientpiecomparision: the archived cash and F&O trades together.
CREATE VIEW trades_hist_v AS
  SELECT 'CASH'::varchar AS segment, firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code AS scrip,
         buy_sell, quantity, rate, trade_value, squareoff, trade_no FROM cash_trades_hist
  UNION ALL
  SELECT 'FO', firmnumber, exchange_code, trade_date, client_code, branchcode, contract_code,
         buy_sell, quantity, rate, trade_value, squareoff, trade_no FROM fo_trades_hist;

-- Simplybuysell: the firm's financial years (the first one's start bounds the dates a report may ask for).
CREATE TABLE firm_years (
  firmnumber     varchar(10) NOT NULL,
  financialyear  varchar(9)  NOT NULL,
  yearstartdt    date NOT NULL,
  yearenddt      date,
  PRIMARY KEY (firmnumber, financialyear)
);

-- Clientjobdelvolcomparision: the volume credited to each sales user (dealer) per client and day (DELIVERY_FLAG 1
-- delivery, 0 intraday jobbing), the users' tree (branch, family / sub-family / dealer uplines, team leader,
-- introducer, relationship) and the users.
CREATE TABLE sales_credit (
  firm_number        varchar(10) NOT NULL,
  user_id_code       varchar(30) NOT NULL,
  sales_credit_date  date NOT NULL,
  client_code        varchar(20),
  exchange_code      varchar(10),
  scrip_code         varchar(20),
  buy_sell           varchar(1),
  delivery_flag      numeric(1) DEFAULT 0,
  quantity           numeric(15) DEFAULT 0,
  credit_value       numeric(18,2) DEFAULT 0
);
CREATE TABLE user_tree (
  firm_number         varchar(10) NOT NULL,
  user_for_code       varchar(30) NOT NULL,
  branch_id_code      varchar(20),
  upline_min_1        varchar(20),
  upline_min_2        varchar(20),
  upline_min_3        varchar(20),
  dealer_code         varchar(20),
  team_leader_code    varchar(20),
  dealer_intro_code   varchar(20),
  cash_relation_code  varchar(20),
  PRIMARY KEY (firm_number, user_for_code)
);
CREATE TABLE user_master (
  firm_number   varchar(10) NOT NULL,
  user_id_code  varchar(30) NOT NULL,
  user_name     varchar(100),
  active        numeric(1) DEFAULT 1,
  PRIMARY KEY (firm_number, user_id_code)
);

-- generalcharge: the session's clearing cheques (an Oracle global temporary table there), the cheques' bookings,
-- the firm's GST rates, the states (UT_FLAG 1: a union territory, UGST instead of SGST) and the journal series.
-- Oracle's global temporary tables (rows kept across commits, seen by their session alone) are defined in the schema
-- global_temporary: the Oracle stand-in gives each new session its own temporary copy of each.
CREATE SCHEMA IF NOT EXISTS global_temporary;
CREATE TABLE global_temporary.tmprepgenerate (
  tempint1   numeric(12),
  temptext1  varchar(100),
  temptext2  varchar(100),
  tempnum1   numeric(18,2),
  tempnum2   numeric(18,2),
  tempdate1  date
);
CREATE TABLE clearing_cheques (
  firmnumber    varchar(10) NOT NULL,
  chequenumber  varchar(20) NOT NULL,
  client_code   varchar(20) NOT NULL,
  bookingentry  varchar(30),
  chequedate    date,
  amount        numeric(18,2),
  PRIMARY KEY (firmnumber, chequenumber)
);
CREATE TABLE gst_master (
  firmnumber  varchar(10) PRIMARY KEY,
  cgst_rate   numeric(6,2) DEFAULT 0,
  sgst_rate   numeric(6,2) DEFAULT 0,
  igst_rate   numeric(6,2) DEFAULT 0
);
CREATE TABLE state_master (
  state_code  varchar(10) PRIMARY KEY,
  state_name  varchar(50),
  ut_flag     numeric(1) DEFAULT 0,
  active      numeric(1) DEFAULT 1
);
CREATE TABLE series_master (
  firmnumber     varchar(10) NOT NULL,
  financialyear  varchar(9)  NOT NULL,
  seriescode     varchar(5)  NOT NULL,
  seriestag      varchar(5)  NOT NULL,
  lastdocno      numeric(7)  DEFAULT 0,
  PRIMARY KEY (firmnumber, financialyear, seriescode, seriestag)
);

-- ===== Neatregistrationexport (issue 6) =====
-- NEAT clients (CLIENTS), their NEAT registrations with the partner solution and API key (NU_COMPANY), and the
-- clients who opted out of the registration export (NEAT_OPTOUT).
CREATE TABLE clients (
  cfirmnumber  varchar(10) NOT NULL,
  cclientcode  varchar(20) NOT NULL,
  cclientid    varchar(20) NOT NULL,
  cclientname  varchar(100),
  cpan         varchar(10),
  cemail       varchar(100),
  cmobile      varchar(20),
  ncloud       numeric(1) DEFAULT 0,
  nactive      numeric(1) DEFAULT 1,
  ndeleted     numeric(1) DEFAULT 0,
  dlastlogin   date,
  PRIMARY KEY (cfirmnumber, cclientcode)
);
CREATE TABLE nu_company (
  nregid             numeric(12) PRIMARY KEY,
  cfirmnumber        varchar(10) NOT NULL,
  client_code        varchar(20) NOT NULL,
  ccompanyname       varchar(100),
  partnersolutionid  varchar(20),
  neatversion        varchar(10),
  capikey            varchar(100),
  capikey_en         varchar(200),
  dregistered        date,
  cstatus            varchar(1) DEFAULT 'A'
);
CREATE TABLE neat_optout (
  cclientid  varchar(20) PRIMARY KEY,
  dopted     date
);

-- ===== getDormantaccountdetails, getClientLevelnonusage (issue 8); getClientInternalTrades, MissingPan (issue 11) =====
-- Trades: CASH_TRADES / FO_TRADES (and *_HIST for the previous year); ledger: LEDGER; SMS text: SMS_SETUP.
-- A branch with its region and zone, from HIERARCHY_MASTER (BR branch, RG region whose parent is the zone).
CREATE VIEW branch_hierarchy AS
  SELECT br.firmnumber, br.hierarchy_code AS branch_code, br.hierarchy_name AS branch_name,
         rg.hierarchy_code AS region, rg.parent_code AS zone
    FROM hierarchy_master br
    LEFT JOIN hierarchy_master rg ON rg.firmnumber = br.firmnumber AND rg.hierarchy_type = 'RG' AND rg.hierarchy_code = br.parent_code
   WHERE br.hierarchy_type = 'BR';
-- A client's flags (issue 11): RP related party (left out of MissingPan), PANEXEMPT (needs no PAN), NOINTERNAL,
-- ERROR, PRO ... (accounts left out of getClientInternalTrades).
CREATE TABLE client_flags (
  firmnumber   varchar(10) NOT NULL,
  client_code  varchar(20) NOT NULL,
  flag_code    varchar(20) NOT NULL,
  flag_date    date DEFAULT sysdate(),
  PRIMARY KEY (firmnumber, client_code, flag_code)
);

-- ===== Apclientsdetails (issue 12) =====
-- Authorised persons (sub-brokers); a client's AP is client_master.subbrokerage_id.
CREATE TABLE ap_master (
  firmnumber      varchar(10) NOT NULL,
  ap_code         varchar(20) NOT NULL,
  ap_name         varchar(100),
  branch_num      varchar(20),
  ap_regno        varchar(30),
  ap_pan          varchar(10),
  ap_status       varchar(1) DEFAULT 'A',     -- A active, S suspended, C cancelled
  sharing_pct     numeric(5,2) DEFAULT 0,     -- the AP's share of the brokerage
  fo_sharing_pct  numeric(5,2),               -- its share on F&O, when it differs
  ap_startdate    date,
  ap_enddate      date,
  PRIMARY KEY (firmnumber, ap_code)
);
-- Exchange-wise mapping of clients to APs.
CREATE TABLE ap_client_map (
  firmnumber      varchar(10) NOT NULL,
  client_code     varchar(20) NOT NULL,
  ap_code         varchar(20) NOT NULL,
  exchange_code   varchar(10),
  mapped_date     date,
  unmapped_date   date,
  sharing_pct     numeric(5,2),
  mapping_status  varchar(1) DEFAULT 'A',
  dormant         numeric(1) DEFAULT 0
);
-- The clients' trades per day, exchange and segment (CM cash, FO derivatives), with the AP they were booked under.
CREATE TABLE ap_trades (
  firmnumber       varchar(10) NOT NULL,
  client_code      varchar(20) NOT NULL,
  ap_code          varchar(20),
  trade_date       date,
  exchange_code    varchar(10),
  segment          varchar(5),
  settlement_no    varchar(20),
  trade_status     varchar(1) DEFAULT 'N',    -- N normal, C cancelled, R reversed
  cancel_date      date,
  cancel_reason    varchar(60),
  buy_qty          numeric(15) DEFAULT 0,
  buy_value        numeric(15,2) DEFAULT 0,
  sell_qty         numeric(15) DEFAULT 0,
  sell_value       numeric(15,2) DEFAULT 0,
  cash_turnover    numeric(15,2) DEFAULT 0,
  fo_turnover      numeric(15,2) DEFAULT 0,
  cash_brokerage   numeric(15,2) DEFAULT 0,
  fo_brokerage     numeric(15,2) DEFAULT 0,
  other_brokerage  numeric(15,2) DEFAULT 0,
  cash_trades      numeric(8) DEFAULT 0,
  fo_trades        numeric(8) DEFAULT 0,
  cash_stt         numeric(15,2) DEFAULT 0,
  fo_stt           numeric(15,2) DEFAULT 0,
  cash_charges     numeric(15,2) DEFAULT 0,
  fo_charges       numeric(15,2) DEFAULT 0,
  stamp_duty       numeric(15,2) DEFAULT 0,
  gst_amount       numeric(15,2) DEFAULT 0
);
CREATE TABLE ap_ledger (
  firmnumber     varchar(10) NOT NULL,
  client_code    varchar(20) NOT NULL,
  exchange_code  varchar(10),
  voucher_date   date,
  debit_amount   numeric(15,2) DEFAULT 0,
  credit_amount  numeric(15,2) DEFAULT 0
);
-- The clients' holdings (and what of them is pledged) with the haircut taken on them as collateral.
CREATE TABLE ap_holdings (
  firmnumber     varchar(10) NOT NULL,
  client_code    varchar(20) NOT NULL,
  exchange_code  varchar(10),
  isin           varchar(12),
  scrip_name     varchar(60),
  holding_date   date,
  quantity       numeric(15) DEFAULT 0,
  pledged_qty    numeric(15) DEFAULT 0,
  closing_rate   numeric(15,4) DEFAULT 0,
  cash_haircut   numeric(5,2),
  fo_haircut     numeric(5,2)
);

-- ===== getBranchIncome, getBudgetDetails, Sendbirthdaysms, getusedunusedchequedetails, FileImportExportstat, Rmmessagerequest (issue 17) =====
-- Rmmessagerequest: the RM's requests for messengers (TMESSAGEREQUESTLOG) and the dealers (SYDEALER: name, rank,
-- contact). The request's own CFIRMNUMBER and CDEALERCODE are the ones the report lists; the dealer's firm and
-- code are SYDEALER.CFIRMNUMBER / SYDEALER.CDEALERCODE through the two functions below (PostgreSQL's
-- table.function notation), so that the report's unqualified CFIRMNUMBER and CDEALERCODE name one column each.
CREATE TABLE tmessagerequestlog (
  cfirmnumber                 varchar(10),
  vfirmho                     varchar(30),
  cselect                     varchar(30),
  cbranchid                   varchar(30),
  crequest_id                 varchar(30),
  ctype                       varchar(30),
  csname                      varchar(100),
  caddress1                   varchar(200),
  caddress2                   varchar(200),
  ccity                       varchar(30),
  cdistrict                   varchar(30),
  cstate                      varchar(30),
  ccountry                    varchar(30),
  cpincode                    varchar(30),
  ctelres                     varchar(30),
  ctelout                     varchar(30),
  coffice_fax                 varchar(30),
  cmobile                     varchar(30),
  coffice_email               varchar(100),
  crlationship                varchar(30),
  cremarks                    varchar(200),
  cassignto                   varchar(30),
  creqstatus                  varchar(30),
  cerrornumber                varchar(30),
  cerrordescription           varchar(200),
  nadvancepay                 numeric(15,2),
  coldrequest_id              varchar(30),
  drequestdt                  date,
  cbranch                     varchar(30),
  cmesapplyfor                varchar(30),
  cattendby                   varchar(30),
  drequest_date               date,
  drequest_time               date,
  dsrn_issuedate              date,
  cweeklyoff                  varchar(30),
  dmarriagedt                 date,
  cfamilytype                 varchar(30),
  clastentryby                varchar(30),
  dlastentrydt                date,
  clastmodifiedby             varchar(30),
  dlastmodifieddt             date,
  clanguagecode               varchar(30),
  ctel_office_countrycode     varchar(30),
  ctel_office_areacode        varchar(30),
  ctel_office_no              varchar(30),
  ctel_residencecountrycode   varchar(30),
  ctel_residence_areacode     varchar(30),
  ctel_residence_no           varchar(30),
  ctel_mobile_countrycode     varchar(30),
  ctel_mobile_areacode        varchar(30),
  ctel_mobile_no              varchar(30),
  cpager_countrycode          varchar(30),
  cpager_areacode             varchar(30),
  cpager_no                   varchar(30),
  ccanvassercode              varchar(30),
  ccanvassersurname           varchar(100),
  cmescode                    varchar(30),
  cmessengername              varchar(100),
  cregistercode               varchar(30),
  cregistername               varchar(100),
  cdealercode                 varchar(30),
  nadjustable_advance         numeric(15,2),
  nadvance_iou                numeric(15,2),
  nadjustable_cash            numeric(15,2),
  ncash_iou                   numeric(15,2),
  nrecovery_amount            numeric(15,2),
  cbank_countrycode           varchar(30),
  cbank_statecode             varchar(30),
  cbank_citycode              varchar(30),
  cbank_code                  varchar(30),
  cbank_name                  varchar(100),
  cbank_countryname           varchar(100),
  cbank_statename             varchar(100),
  cbank_cityname              varchar(100),
  cbankbranchcode             varchar(30),
  cbankbranchname             varchar(100),
  cbank_accountno             varchar(30),
  cbank_signatorytype         varchar(30),
  cbank_signatoryname         varchar(100),
  cebank_signatoryname        varchar(100),
  caccount_address_1          varchar(200),
  caccount_address_2          varchar(200),
  ccountrycode                varchar(30),
  ccountryname                varchar(100),
  cstatecode                  varchar(30),
  cstatename                  varchar(100),
  ccitycode                   varchar(30),
  ccityname                   varchar(100),
  csrn_sentadd                varchar(30),
  csrn_courierno              varchar(30),
  dsrn_courier_date           date,
  csrn_couriername            varchar(100),
  csrn_address1               varchar(200),
  csrn_address2               varchar(200),
  csrn_countrycode            varchar(30),
  csrn_countryname            varchar(100),
  csrn_statecode              varchar(30),
  csrn_statename              varchar(100),
  csrn_citycode               varchar(30),
  csrn_cityname               varchar(100),
  csrn_pincode                varchar(30),
  csrn_phone_no               varchar(30),
  cbook_sentadd               varchar(30),
  cbook_courierno             varchar(30),
  dbook_courier_date          date,
  cbook_couriername           varchar(100),
  cbook_address1              varchar(200),
  cbook_address2              varchar(200),
  cbook_countrycode           varchar(30),
  cbook_countryname           varchar(100),
  cbook_statecode             varchar(30),
  cbook_statename             varchar(100),
  cbook_citycode              varchar(30),
  cbook_cityname              varchar(100),
  cbook_pincode               varchar(30),
  cbook_phone_no              varchar(30),
  canexbook_sentadd           varchar(30),
  canexbook_courierno         varchar(30),
  danexbook_courier_date      date,
  canexbook_couriername       varchar(100),
  canexbook_address1          varchar(200),
  canexbook_address2          varchar(200),
  canexbook_countrycode       varchar(30),
  canexbook_countryname       varchar(100),
  canexbook_statecode         varchar(30),
  canexbook_statename         varchar(100),
  canexbook_citycode          varchar(30),
  canexbook_cityname          varchar(100),
  canexbook_pincode           varchar(30),
  canexbook_phone_no          varchar(30)
);
CREATE TABLE sydealer (
  dlr_firmnumber   varchar(10) NOT NULL,
  dlr_dealercode   varchar(30) NOT NULL,
  cdealername      varchar(100),
  cdealer_surname  varchar(100),
  crankname        varchar(50),
  cmobileno        varchar(20),
  cemailaddress    varchar(100)
);
CREATE FUNCTION cfirmnumber(sydealer) RETURNS varchar LANGUAGE sql IMMUTABLE AS $$ SELECT $1.dlr_firmnumber $$;
CREATE FUNCTION cdealercode(sydealer) RETURNS varchar LANGUAGE sql IMMUTABLE AS $$ SELECT $1.dlr_dealercode $$;

-- getusedunusedchequedetails: the firm's cheque books (MASFIRM_D; the *_RIGHT columns are the branch and
-- hierarchy codes that may see a book) and the cheques written from them (TRNFIRM_D).
CREATE TABLE masfirm_d (
  firmnumber              varchar(10) NOT NULL,
  financialyear           numeric(4),
  bank_code               varchar(20),
  bank_name               varchar(100),
  account_no              varchar(30),
  client_code             varchar(20),      -- the bank's ledger account
  b_book_no               varchar(20) NOT NULL,
  b_startnumber           numeric(10),
  b_endnumber             numeric(10),
  issue_date              date,
  issued_to               varchar(50),
  remarks                 varchar(200),
  book_status             char(1) DEFAULT 'A',   -- A active, C cancelled
  ho_id                   varchar(10),
  branch_right            varchar(20),
  family_right            varchar(20),
  subfamily_right         varchar(20),
  dealer_right            varchar(20),
  currentdealer_right     varchar(20),
  teamleader_right        varchar(20),
  introducer_right        varchar(20),
  relationship_mgr_right  varchar(20)
);
CREATE TABLE trnfirm_d (
  firmnumber     varchar(10) NOT NULL,
  b_book_no      varchar(20) NOT NULL,
  b_startnumber  numeric(10),
  b_endnumber    numeric(10),
  cheque_no      numeric(10),
  cheque_date    date,
  client_code    varchar(20),
  amount         numeric(15,2),
  voucherno      varchar(20),
  cancelled      char(1) DEFAULT 'N',
  ho_id          varchar(10)
);

-- getBudgetDetails: brokerage earned (CLIENT_BROKERAGE, alias B) against the budget (BUDGET_MASTER, alias T),
-- by month, exchange, branch and product (BUDGET_PRODUCT, joined on PRODUCT_CODE).
CREATE TABLE client_brokerage (
  firmnumber     varchar(10) NOT NULL,
  financialyear  numeric(4),
  trade_date     date,
  client_code    varchar(20),
  exchange_code  varchar(10),
  branch_code    varchar(20),
  product_code   numeric(4),
  turnover       numeric(18,2) DEFAULT 0,
  brokerage      numeric(15,2) DEFAULT 0
);
CREATE TABLE budget_master (
  firmnumber     varchar(10) NOT NULL,
  budget_month   varchar(6),                -- YYYYMM
  exchange_code  varchar(10),
  branch_code    varchar(20),
  product_code   numeric(4),
  budget_amount  numeric(15,2) DEFAULT 0,
  active         numeric(1) DEFAULT 1       -- the budget in force
);
CREATE TABLE budget_product (
  product_code   numeric(4) PRIMARY KEY,
  product_name   varchar(100),
  active         numeric(1) DEFAULT 1
);

-- getBranchIncome: the branches' income vouchers (alias a; FIRMNUMBER is the branch), their heads and segments,
-- and the branches' expenses.
CREATE TABLE branch_income_ledger (
  firmnumber       varchar(10) NOT NULL,
  financialyear    numeric(4),
  transactiondate  date,
  voucherno        varchar(20),
  clientcode       varchar(20),
  incomehead       varchar(20),
  segmentcode      varchar(10),
  drcr             char(1),                 -- C income, D reversal
  amount           numeric(15,2) DEFAULT 0,
  status           char(1) DEFAULT 'A',     -- A approved
  sharingflag      char(1) DEFAULT 'N',     -- Y: the part shared with sub-brokers
  dealer_code      varchar(20),
  relationship_id  varchar(20)
);
CREATE TABLE income_head_master (
  incomehead  varchar(20) PRIMARY KEY,
  headname    varchar(100),
  headtype    varchar(20)                   -- BROKERAGE, OTHER
);
CREATE TABLE income_segment_master (
  segmentcode  varchar(10) PRIMARY KEY,
  segmentname  varchar(50),
  segmenttype  varchar(10)                  -- DP for the depository, else the exchange segments
);
CREATE TABLE branch_expense (
  firmnumber     varchar(10) NOT NULL,
  financialyear  numeric(4),
  expensedate    date,
  expensehead    varchar(20),              -- RECOVERY: recovered from the dealer, taken off
  dealer_code    varchar(20),
  amount         numeric(15,2) DEFAULT 0,
  status         char(1) DEFAULT 'A'
);
-- Sendbirthdaysms: the clients who asked for no SMS of a kind (ACTION_CODE as in SMS_SETUP, e.g. BIRTHDAY).
CREATE TABLE sms_optout (
  firmnumber   varchar(10) NOT NULL,
  client_code  varchar(20) NOT NULL,
  action_code  varchar(20) NOT NULL,
  optout_date  date DEFAULT sysdate()
);

-- ===== getsettleclosedetails (issue 14) =====
-- Settlement master: one row per settlement (book type and number) of an exchange; LdAddon.getSettlementmaster
-- reads it. auction_flag marks the auction-type books (an auction, a close-out of an auction).
CREATE TABLE settlement_master (
  firmnumber     varchar(10) NOT NULL,
  exchange_code  varchar(10) NOT NULL,
  booktype_code  varchar(10) NOT NULL,
  settlement_no  numeric(10) NOT NULL,
  start_date     date,
  end_date       date,
  payin_date     date,
  payout_date    date,
  auction_flag   numeric(1) DEFAULT 0,
  PRIMARY KEY (firmnumber, exchange_code, booktype_code, settlement_no)
);
-- The exchanges of a financial year and the version of their bill files.
CREATE TABLE l_exchange (
  exchange_code              varchar(10) NOT NULL,
  financial_year             varchar(9)  NOT NULL,
  exchange_version_billsoft  varchar(10),
  PRIMARY KEY (exchange_code, financial_year)
);
-- A client's obligation in a scrip in a settlement (normal, reversal, provisional, auction, close-out books):
-- quantities bought and sold, and the part settled internally against another client (internal shortage).
-- cln_impclicod is the client's code in the exchange's files.
CREATE TABLE settlement_obligation (
  firmnumber     varchar(10) NOT NULL,
  exchange_code  varchar(10) NOT NULL,
  booktype_code  varchar(10) NOT NULL,
  settlement_no  numeric(10) NOT NULL,
  client_code    varchar(20) NOT NULL,
  cln_impclicod  varchar(20),
  scrip_code     varchar(20) NOT NULL,
  isin           varchar(12),
  buy_qty        numeric(15) DEFAULT 0,
  sell_qty       numeric(15) DEFAULT 0,
  internal_qty   numeric(15) DEFAULT 0,
  buy_value      numeric(18,2) DEFAULT 0,
  sell_value     numeric(18,2) DEFAULT 0
);
-- Shares a client delivered to (pay-in) or received from (pay-out) the broker for a settlement, by day.
CREATE TABLE settlement_delivery (
  firmnumber     varchar(10) NOT NULL,
  exchange_code  varchar(10) NOT NULL,
  booktype_code  varchar(10) NOT NULL,
  settlement_no  numeric(10) NOT NULL,
  client_code    varchar(20) NOT NULL,
  cln_impclicod  varchar(20),
  scrip_code     varchar(20) NOT NULL,
  delivery_date  date,
  delivered_qty  numeric(15) DEFAULT 0,
  received_qty   numeric(15) DEFAULT 0
);
-- A scrip's closing rate (and the previous close) on a market day.
CREATE TABLE closing_rate (
  firmnumber     varchar(10) NOT NULL,
  exchange_code  varchar(10) NOT NULL,
  scrip_code     varchar(20) NOT NULL,
  market_date    date NOT NULL,
  close_rate     numeric(15,4),
  prev_close     numeric(15,4)
);
-- The exchange's scrips.
CREATE TABLE scrip_master (
  firmnumber     varchar(10) NOT NULL,
  exchange_code  varchar(10) NOT NULL,
  scrip_code     varchar(20) NOT NULL,
  isin           varchar(12),
  scrip_name     varchar(100)
);
