-- The laundry database in SQLite's dialect, for the Oracle stand-in in stubs/: the tables that
-- dataModel.req_GetInfo_old reads, with only the columns it names, its view, and DataReader's flag.
create table businessunit (businessunit_id integer primary key, code integer);
create table customer (customer_id integer primary key, customernumber integer, name text, defaultbusinessunit_id integer, active text);
create table client (client_id integer primary key, customer_id integer, clientnumber integer, name text);
create table uniqueresidentialitem (uniqueresidentialitem_id integer primary key, primaryid text, businessunit_id integer, client_id integer);
create table secondaryidresidentialitem (uniqueresidentialitem_id integer, secondaryid text);
create table product_desc (product_id integer, language_id integer, description text);
create table uniqueresidentialitemproduct (uniqueresidentialitem_id integer, product_id integer);
create table clientdeliverynote (clientdeliverynote_id integer primary key, clientdeliverynotenumber integer);
create table clientdeliverynoteline (clientdeliverynoteline_id integer primary key, clientdeliverinote_id integer);
-- outscantimestamp as 'YYYY-MM-DD HH:MM:SS' in UTC, as datetime() writes it.
create table clientdelnotelinescan (outscanclientdelnoteline_id integer, uniqueresidentialitem_link_id integer, outscantimestamp text);
create table flag (flag_id integer);

-- req_GetInfo_old without its last WHERE, with sysdate - 7 written as datetime('now', '-7 days').
create view v_cdn_stackcheck as
select coalesce(v.secondaryid, v.primaryid) primaryid, v.customernumber, v.customername,v.clientnumber, v.clientname, v.lastoutnote, v.prod_desc, (select count(cdn.clientdeliverynotenumber)
   from clientdeliverynote cdn
   join clientdeliverynoteline cdl
   on cdn.clientdeliverynote_id = cdl.clientdeliverinote_id
   where cdn.clientdeliverynotenumber = v.lastoutnote) 
   id_qty
from(select 
   u.uniqueresidentialitem_id,
   b.code bucode,
   c.customernumber customernumber,
   c.name customername,
   k.clientnumber clientnumber,
   k.name clientname,
   u.primaryid primaryid,
   (SELECT su.secondaryid from  secondaryidresidentialitem su
   where su.uniqueresidentialitem_id = u.uniqueresidentialitem_id) secondaryid,
   (select max(cdn.clientdeliverynotenumber)
   from clientdeliverynote cdn
   join clientdeliverynoteline cdl
   on cdn.clientdeliverynote_id = cdl.clientdeliverinote_id
   join clientdelnotelinescan s
   on cdl.clientdeliverynoteline_id = s.outscanclientdelnoteline_id
   where s.uniqueresidentialitem_link_id = u.uniqueresidentialitem_id and s.outscantimestamp > datetime('now', '-7 days')) lastoutnote,
   (select pd.description
   from product_desc pd
   join uniqueresidentialitemproduct up
   on up.product_id = pd.product_id
   where pd.language_id = 1 and up.uniqueresidentialitem_id = u.uniqueresidentialitem_id) prod_desc
from businessunit b
join customer c on c.DEFAULTBUSINESSUNIT_ID = b.BUSINESSUNIT_ID
join client k on k.CUSTOMER_ID = c.CUSTOMER_ID
join uniqueresidentialitem u
   on u.businessunit_id = b.BUSINESSUNIT_ID and u.client_id = k.CLIENT_ID
where c.active = 'Y' and b.code = 10 and (length(u.primaryid) = 24 OR (SELECT length(su.secondaryid) from  secondaryidresidentialitem su
   where su.uniqueresidentialitem_id = u.uniqueresidentialitem_id)=24) ) v;
