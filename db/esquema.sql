-- Tables of the data layer (src/datos.cs) and the rows the pages need from the start.
create table doc_tipodocumento (id int primary key, tipodocumento text);
create table doc_subtipodocumento (id int primary key, subtipodocumento text, prefijo text, id_tipodocumento int references doc_tipodocumento, atributosobligatorios boolean default false, eid text default '1');
create table doc_estadotipodocumento (id int primary key, codigo text, estadotipodocumento text, id_tipodocumento int references doc_tipodocumento, inicial boolean default false, eid text default '1');
-- The transitions into a state; sp_ejecucionfinal names a procedure (id_documento int, eid text, usuario int) run for the document that enters it.
create table doc_estadotipodocumento_subtipodocumento (id serial primary key, estadotipodocumento_subtipodocumento text, id_estadotipodocumento_destino int references doc_estadotipodocumento, sp_ejecucionfinal text default '', active int default 1);
create table doc_flujodocumento (id serial primary key, id_subtipodocumento_origen int references doc_subtipodocumento, id_estadotipodocumento_origen int references doc_estadotipodocumento, id_subtipodocumento_destino int references doc_subtipodocumento, replicaritems boolean default false, eid text default '1');
create table doc_documento (id serial primary key, documento_codigo text, documento_numero int, prefijo text, subtotal float8, descuento float8, iva float8, total float8, costo float8, rentabilidad float8, trm float8,
  fecha_fh timestamp, fechasugerida_fh timestamp, fechacierre_ff timestamp, fechalimite_fh timestamp, id_subtipodocumento int, id_tercero_cliente int, id_documento int, id_tercero_proveedor int, id_prioridaddocumento int,
  id_moneda int, id_estadotipodocumento int, id_motivoestado int, id_sucursal int, telefonoentrega text, direccionentrega text, asunto text, observaciones text, solicitante text, eid text);
create table doc_documento_requisicion (id int primary key references doc_documento, documento_requisicion text);
create table doc_documento_salida (id int primary key references doc_documento, documento_salida text, id_usuario_recibe int, id_tercero_transportador int);
create table doc_documento_ot (id int primary key references doc_documento, id_equipo int);
create table doc_documento_contacto (id serial primary key, id_documento int references doc_documento, id_contacto int, eid text);
create table equ_equipo (id serial primary key, equipo text, id_tercero int, id_sucursal int, horometroactual float8 default 0);
create table equ_trazabilidad (id serial primary key, essoporte boolean, fecha_ff timestamp, horometro float8, id_equipo int references equ_equipo, id_sucursal int, id_tercero int, trazabilidad text,
  id_documento int references doc_documento, id_tipotrazabilidad int, active int default 1, eid text);

insert into doc_tipodocumento values (2, 'Orden de trabajo'), (6, 'Remisión de salida'), (7, 'Requisición');
insert into doc_subtipodocumento (id, subtipodocumento, prefijo, id_tipodocumento, atributosobligatorios) values
  (10, 'Requisición', 'REQ', 7, false), (11, 'Requisición con atributos obligatorios', 'RQA', 7, true),
  (15, 'Salida de equipo', 'SEQ', 6, false), (16, 'Remisión', 'REM', 6, false), (20, 'Orden de trabajo', 'OT', 2, false);
insert into doc_estadotipodocumento (id, codigo, estadotipodocumento, id_tipodocumento, inicial) values
  (2, 'CER', 'Cerrada', 2, false), (1, 'ABI', 'Abierta', 2, true), (4, 'CER', 'Cerrada', 6, false), (3, 'ABI', 'Abierta', 6, true),
  (6, 'CER', 'Cerrada', 7, false), (5, 'ABI', 'Abierta', 7, true);
insert into doc_estadotipodocumento_subtipodocumento (estadotipodocumento_subtipodocumento, id_estadotipodocumento_destino) values
  ('Crear orden de trabajo', 1), ('Crear remisión', 3), ('Crear requisición', 5);
insert into doc_flujodocumento (id_subtipodocumento_origen, id_estadotipodocumento_origen, id_subtipodocumento_destino, replicaritems) values
  (20, 1, 15, true), (20, 2, 15, true);
