-- Test data: two organisations, one department with a full-access and a restricted user, and documents
-- in every register for both organisations.
INSERT INTO rekv (nn, naim) VALUES (1, N'ООО Альфа'), (2, N'ООО Бета');
INSERT INTO login9 ([key], [text], parent, viv) VALUES
    ('d1', N'Канцелярия', '0_', 0), ('u1', 'ivanov', 'd1', 0), ('u2', 'petrov', 'd1', 1);
INSERT INTO vx (org, nom, datt0, dkk0, dsnk0, ktr, nmestonah, pop1, pop2, pop3, pop4, pop5) VALUES
    (1, 101, '2023-05-07', '2023-06-01', '', 1, '123', 'petrov', NULL, NULL, NULL, NULL),
    (1, 102, '2023-05-08', '2023-06-02', '10.06.2023', 0, '1e5', NULL, NULL, NULL, NULL, N'Канцелярия'),
    (1, 103, '2023-05-09', '2023-06-03', '', 0, '7', 'sidorov', NULL, NULL, NULL, NULL),
    (2, 201, '2023-05-10', '2023-06-04', '', 1, '5', 'petrov', NULL, NULL, NULL, NULL);
INSERT INTO [is] (org, nomis, datt0, dsk0, datisp0, kon, nmestonah, pop1, pop2, pop3, pop4, pop5) VALUES
    (1, 301, '2023-07-01', '2023-07-15', '', 1, '1', NULL, 'petrov', NULL, NULL, NULL),
    (1, 302, '2023-07-02', '2023-07-16', '20.07.2023', 0, '2', NULL, NULL, N'Канцелярия', NULL, NULL),
    (1, 303, '2023-07-03', '2023-07-17', '', 0, '3', 'nobody', NULL, NULL, NULL, NULL),
    (2, 401, '2023-07-04', '2023-07-18', '', 0, '4', 'petrov', NULL, NULL, NULL, NULL);
INSERT INTO vnu (org, nomis, datt0, dsk0, datisp0, kon, nmestonah, pop1, pop2, pop3, pop4, pop5) VALUES
    (1, 501, '2023-08-01', '2023-08-15', '', 1, '1', NULL, NULL, NULL, 'petrov', NULL),
    (1, 502, '2023-08-02', '2023-08-16', '21.08.2023', 0, '2', NULL, NULL, NULL, NULL, N'Канцелярия'),
    (1, 503, '2023-08-03', '2023-08-17', '', 0, '3', 'nobody', NULL, NULL, NULL, NULL),
    (2, 601, '2023-08-04', '2023-08-18', '', 0, '4', 'petrov', NULL, NULL, NULL, NULL);
