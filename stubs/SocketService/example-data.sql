-- Örnek veri: başlatma betiği bunu veritabanı ilk kurulduğunda bir kez yükler (örnek görevler için).
-- Yükleme emri: 2 adet masa; stokta MS100 barkodlu 5 adet.
insert into "Product" ("Oid","Name") values ('00000000-0000-0000-0000-000000000001','Masa');
insert into "LoadingForm" ("Oid","LoadingFormStatus") values ('00000000-0000-0000-0000-000000000002',1);
insert into "LoadingFormDetail" ("Oid","LoadingForm","Product","Quantity","LoadedQuantity")
  values ('00000000-0000-0000-0000-000000000003','00000000-0000-0000-0000-000000000002','00000000-0000-0000-0000-000000000001',2,0);
insert into "ProductLine" ("Oid","Barcode","Product","InputAndOutput","Quantity")
  values ('00000000-0000-0000-0000-000000000004','MS100','00000000-0000-0000-0000-000000000001',0,5);
-- Üretimden depo girişi: W1 iş emri (5 adet), paket etiketi A1-W1-001.
insert into "CuttingPackage" ("Oid") values ('00000000-0000-0000-0000-000000000005');
insert into "Product" ("Oid","PrdoductType","Code","Name","UnitSet","CuttingPackage")
  values ('00000000-0000-0000-0000-000000000006',1,'P1','Paket','U1','00000000-0000-0000-0000-000000000005');
insert into "WorkOrder" ("Oid","Barcode","Product","WorkQuantity","WorkOrderWokType","Rate")
  values ('00000000-0000-0000-0000-000000000007','W1','00000000-0000-0000-0000-000000000006',5,1,1);
insert into "WorkPackage" ("Oid","Barcode","WorkBarcode","WorkOrder")
  values ('00000000-0000-0000-0000-000000000008','A1-W1-001','W1','00000000-0000-0000-0000-000000000007');
commit;
