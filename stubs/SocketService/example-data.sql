-- Örnek veri: başlatma betiği bunu veritabanı ilk kurulduğunda bir kez yükler (örnek görevler için).
-- Yükleme emri: 2 adet masa; stokta MS100 barkodlu 5 adet.
insert into "Product" ("Oid","Name") values ('00000000-0000-0000-0000-000000000001','Masa');
insert into "LoadingForm" ("Oid","LoadingFormStatus") values ('00000000-0000-0000-0000-000000000002',1);
insert into "LoadingFormDetail" ("Oid","LoadingForm","Product","Quantity","LoadedQuantity")
  values ('00000000-0000-0000-0000-000000000003','00000000-0000-0000-0000-000000000002','00000000-0000-0000-0000-000000000001',2,0);
insert into "ProductLine" ("Oid","Barcode","Product","InputAndOutput","Quantity")
  values ('00000000-0000-0000-0000-000000000004','MS100','00000000-0000-0000-0000-000000000001',0,5);
commit;
