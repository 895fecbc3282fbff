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
