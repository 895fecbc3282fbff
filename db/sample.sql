-- A few sample rows for the example (example/Program.cs).
SET search_path = oracle, "$user", public, pg_catalog;
INSERT INTO tipoftheday (tipno, tiptext, active) VALUES
  (1, 'Check the client''s margin shortfall before the pay-in day.', 1),
  (2, 'Reconcile the bank book with the exchange obligation every evening.', 1),
  (3, 'Export the CTCL file before the exchange cut-off time.', 1);
