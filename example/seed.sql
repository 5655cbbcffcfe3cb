-- Seed of the web service replacement for the example and the tests; dates are relative to now.
-- Owners: 1 Théâtre du Lac (the operator's), 2 Compagnie des Ombres. Operator: user 1.
INSERT INTO rooms VALUES
 (1,'Grande salle du Lac','GS','12 quai du Lac, 74000 Annecy',1),
 (2,'Petite salle','PS','14 quai du Lac, 74000 Annecy',1),
 (3,'Salle des Ombres','SO','3 rue Sombre, 38000 Grenoble',2);

INSERT INTO users VALUES
 (1,'caisse@theatre-du-lac.fr','Claire','Martin','Mme','Française','2 80 05 74 010 123 45','CS100001','04/05/1980','Annecy','2 rue du Port, 74000 Annecy',1),
 (2,'accueil@theatre-du-lac.fr','Paul','Durand','M.','Français','1 82 07 74 010 456 78','CS100002','10/07/1982','Annecy','8 avenue du Rhône, 74000 Annecy',1),
 (3,'julie.bernard@example.org','Julie','Bernard','Mme','Française','2 85 03 69 123 045 12','CS123456','12/03/1985','Lyon','4 rue des Lilas, 69003 Lyon',1),
 (4,'marc.petit@example.org','Marc','Petit','M.','Français','1 78 11 38 185 002 33','CS654321','02/11/1978','Grenoble','9 cours Berriat, 38000 Grenoble',1),
 (5,'lea.roux@example.org','Léa','Roux','Mme','Française','','','','Chambéry','',1),
 (6,'hugo.moreau@example.org','Hugo','Moreau','M.','Français','1 70 01 75 056 789 01','CS200300','15/01/1970','Paris','1 rue Molière, 75001 Paris',1),
 (7,'sophie.blanc@example.org','Sophie','Blanc','Mme','Belge','2 90 09 99 131 222 10','CS300400','21/09/1990','Liège','5 place du Marché, 74000 Annecy',1),
 (8,'ombres@compagnie-des-ombres.fr','Yves','Noir','M.','Français','1 75 02 38 185 111 22','CS400500','02/02/1975','Grenoble','3 rue Sombre, 38000 Grenoble',2);

-- prices: label:price:category:tvaindex:x:y; categories 0 place, 1 repas, 2 boisson
INSERT INTO shows (id,dt,room,showname,prices,tva,status,peoples,internalid,dauteur,frais,astpcnv,capacity,owner) VALUES
 (1,datetime('now','localtime','-4 hours'),2,'Le Misanthrope','Plein tarif:22:0:0:0:0;Tarif enfant:10:0:0:0:0;Repas:18:1:1:0:0;Boisson:4:2:1:0:0','5.5;20','joué','3:2:118:Comédien:0;4:6:150:Régisseur:0','OBJ-2026-001',8,0,3.5,'Places:80;Repas:30;Boissons:60',1),
 (2,datetime('now','localtime','+2 hours'),1,'Cyrano de Bergerac','Plein tarif:25:0:0:0:0;Tarif enfant:12:0:0:0:0;Repas:18:1:1:0:0;Boisson:4:2:1:0:0','5.5;20','en vente','3:2:118:Comédien:0;4:6:150:Régisseur:0;5:7:118:Comédien:0;6:0:10:Auteur:0;7:1:300:Comédien:0','OBJ-2026-002',10,50,3.5,'Places:120;Repas:40;Boissons:80',1),
 (3,datetime('now','localtime','+1 days'),2,'Le Malade imaginaire','Plein tarif:25:0:0:0:0;Tarif enfant:12:0:0:0:0;Repas:18:1:1:0:0;Boisson:4:2:1:0:0','5.5;20','en vente','6:5:8:Auteur:0;7:1:250:Comédien:0','OBJ-2026-003',0,0,0,'Places:80;Repas:30;Boissons:60',1),
 (4,datetime('now','localtime','+3 days'),1,'Les Fourberies de Scapin','Plein tarif:25:0:0:0:0;Tarif enfant:12:0:0:0:0;Repas:18:1:1:0:0;Boisson:4:2:1:0:0','5.5;20','cachet','3:2:118:Comédien:0;5:4:60:Comédien:0;4:6:150:Régisseur:0','OBJ-2026-004',10,30,3.5,'Places:120;Repas:40;Boissons:80',1),
 (5,datetime('now','localtime','-2 days'),2,'Tartuffe','Plein tarif:25:0:0:0:0;Tarif enfant:12:0:0:0:0;Repas:18:1:1:0:0;Boisson:4:2:1:0:0','5.5;20','cachet, joué','3:2:118:Comédien:0;5:7:118:Comédien:0;4:6:150:Régisseur:0','OBJ-2026-005',12,0,0,'Places:80;Repas:30;Boissons:60',1),
 (6,datetime('now','localtime','-1 days'),1,'L''Avare','Plein tarif:28:0:0:0:0;Tarif enfant:14:0:0:0:0;Repas:20:1:1:0:0;Boisson:5:2:1:0:0','5.5;20','joué','7:1:280:Comédien:0;6:0:12:Auteur:0','OBJ-2026-006',0,40,3.5,'Places:120;Repas:40;Boissons:80',1),
 (7,datetime('now','localtime','+2 hours'),3,'Ombres chinoises','Tarif unique:15:0:0:0:0','5.5','en vente','8:1:200:Comédien:0','OBJ-2026-101',0,0,0,'Places:60',2);

-- types, printed, refunded, scanned: one entry a ticket; origin: (TREF=refid) for PP codes, cb=<16 digits> a ticket for bar codes
INSERT INTO reserves VALUES
 (1,2,datetime('now','localtime','-3 days'),'Alice','Dupont','0;0;1','1;1;1','0;0;0','','web','62$1$0$0',1),
 (2,2,datetime('now','localtime','-2 days'),'Bruno','Leroy','0;1','1;1','1;0','','guichet','12$2$0$0',1),
 (3,2,datetime('now','localtime','-1 days'),'Chloé','Lambert','0;0','1;0','0;0','','web','50$1$0$0',1),
 (4,2,datetime('now','localtime','-1 days'),'David','Garnier','0;2;3','1;1;1','0;0;0','','guichet','47$2$0$0',1),
 (5,2,datetime('now','localtime','-2 hours'),'Emma','Faure','0','1','0','','(TREF=12345678)','20$3$0$0;5$1$0$0',1),
 (6,2,datetime('now','localtime','-2 hours'),'François','Blanc','0;1','1;1','0;0','','cb=1234567890123456cb=6543210987654321','37$1$0$0',1),
 (7,2,datetime('now','localtime','-1 days'),'David','Garnier','0;2;3','1;1;1','0;0;0','','guichet','47$2$0$0',1),
 (8,2,datetime('now','localtime','-2 days'),'Gaëlle','Robin','0','1','0','','web','25$3$0$0',1),
 (9,2,datetime('now','localtime','-1 days'),'Hélène','Girard','0','1','0','2$'||strftime('%d/%m/%Y %H:%M:%S','now','localtime','-10 minutes'),'web','25$1$0$0',1),
 (10,3,datetime('now','localtime','-2 days'),'Inès','Marchand','0;1','1;1','0;0','','web','37$1$0$0',1),
 (11,1,datetime('now','localtime','-4 days'),'Jules','Perrin','0;0','1;1','0;0','','guichet','44$2$0$0',1),
 (12,1,datetime('now','localtime','-4 days'),'Karim','Benali','0;2;3','1;1;1','0;0;0','','web','44$1$0$0',1),
 (13,5,datetime('now','localtime','-6 days'),'Laura','Simon','0;0;0','1;1;1','0;0;0','','web','30$3$0$0;45$1$0$0',1),
 (14,5,datetime('now','localtime','-3 days'),'Marc','Olivier','1;3','1;1','0;0','','guichet','16$2$0$0',1),
 (15,6,datetime('now','localtime','-2 days'),'Nina','Colin','0;0;2;2','1;1;1;1','0;0;0;0','','web','96$1$0$0',1),
 (16,4,datetime('now','localtime','-2 hours'),'Olivier','Meyer','0','1','0','','web','25$1$0$0',1),
 (17,7,datetime('now','localtime','-1 days'),'Pauline','Roy','0','1','0','','web','15$4$0$0',2);

INSERT INTO pms VALUES (1,'Carte bancaire',0,1),(2,'Espèces',0,1),(3,'Chèque culture',10,1),(4,'Espèces',0,2);

INSERT INTO sc VALUES (1,datetime('now','localtime','-1 days'),150,1),(2,datetime('now','localtime','-2 hours'),200,1),(3,datetime('now','localtime','-1 days'),80,2);

INSERT INTO transactions VALUES
 (1,datetime('now','localtime','-3 days'),58.77,5.5,3.23,62,'Carte bancaire','Cyrano de Bergerac','vente',1),
 (2,datetime('now','localtime','-2 days'),11.37,5.5,0.63,12,'Espèces','Cyrano de Bergerac','vente',1),
 (3,datetime('now','localtime','-2 days'),-23.7,5.5,-1.3,-25,'Espèces','Cyrano de Bergerac','remboursement',1),
 (4,datetime('now','localtime','-2 hours'),23.7,5.5,1.3,25,'Chèque culture','Cyrano de Bergerac','vente',1),
 (5,datetime('now','localtime','-1 days'),14.22,5.5,0.78,15,'Espèces','Ombres chinoises','vente',2);
