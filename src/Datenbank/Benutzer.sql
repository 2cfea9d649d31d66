-- Benutzer.accdb: the users of the server (the Access engine's stand-in reads it as SQLite)
CREATE TABLE Benutzer (ID INTEGER PRIMARY KEY AUTOINCREMENT, Benutzername VARCHAR(255), VorNachname VARCHAR(255), Passwort VARCHAR(255));
