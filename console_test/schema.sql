CREATE TABLE IF NOT EXISTS series (series integer, x integer, y bigint);
