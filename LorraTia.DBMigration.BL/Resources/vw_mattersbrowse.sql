-- The open matters, for browsing.
CREATE OR REPLACE VIEW vw_mattersbrowse AS
SELECT matter_id, client_id, description FROM matters WHERE active;
