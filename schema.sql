-- The tables that rxassist_wpf and rxpoller read and write.

CREATE TABLE IF NOT EXISTS `scriptList` (
  `script_id` INT NOT NULL,
  `is_private` ENUM('Yes','No') NOT NULL DEFAULT 'No',
  `patient_id` INT NULL,
  `home` INT NOT NULL DEFAULT 0,
  `binid` INT NOT NULL DEFAULT 0,
  `boxid` INT NULL,
  `bags` INT NOT NULL DEFAULT 0,
  `scheduled_date` DATE NULL,
  `date_added` DATETIME NULL DEFAULT CURRENT_TIMESTAMP,
  `date_printed` DATETIME NULL,
  `date_dispatched` DATETIME NULL,
  `date_delivered` DATETIME NULL,
  `date_failed` DATETIME NULL,
  `date_modified` TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  `dispatched` ENUM('Yes','No') NOT NULL DEFAULT 'No',
  PRIMARY KEY (`script_id`, `is_private`)
);

CREATE TABLE IF NOT EXISTS `boxList` (
  `boxid` INT NOT NULL AUTO_INCREMENT,
  `label_text` VARCHAR(100) NOT NULL DEFAULT '',
  `has_delivery` ENUM('Yes','No') NOT NULL DEFAULT 'No',
  `scheduled_date` DATE NULL,
  PRIMARY KEY (`boxid`)
);

CREATE TABLE IF NOT EXISTS `tblpatients` (
  `number` INT NOT NULL,
  `title` VARCHAR(20) NULL,
  `fname` VARCHAR(50) NULL,
  `surname` VARCHAR(50) NULL,
  `houseno` VARCHAR(20) NULL,
  `housename` VARCHAR(50) NULL,
  `address1` VARCHAR(100) NULL,
  `address2` VARCHAR(100) NULL,
  `address3` VARCHAR(100) NULL,
  `address4` VARCHAR(100) NULL,
  `postcode` VARCHAR(10) NULL,
  `mobileno` VARCHAR(20) NULL,
  `email` VARCHAR(100) NULL,
  `consent` VARCHAR(3) NULL,
  `lastmur` DATE NULL,
  PRIMARY KEY (`number`)
);

CREATE TABLE IF NOT EXISTS `tblpmr` (
  `keyid` INT NOT NULL AUTO_INCREMENT,
  `scriptid` INT NOT NULL,
  `number` INT NOT NULL,
  `qty` INT NULL,
  `dispensed` DATETIME NULL,
  PRIMARY KEY (`keyid`)
);

CREATE TABLE IF NOT EXISTS `tblhomes` (
  `hnumber` INT NOT NULL,
  `name` VARCHAR(100) NULL,
  `address1` VARCHAR(100) NULL,
  `address2` VARCHAR(100) NULL,
  `address3` VARCHAR(100) NULL,
  `address4` VARCHAR(100) NULL,
  `postcode` VARCHAR(10) NULL,
  `telephone` VARCHAR(20) NULL,
  PRIMARY KEY (`hnumber`)
);
