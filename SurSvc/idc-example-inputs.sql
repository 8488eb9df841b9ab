-- Inputs of the SQL analyzer tasks 003-034 (battery, PTDT, Wi-Fi, crash log, OS system, process, CSME, audio), to run
-- after idc-example.sql: a second session (2024-05-06 12:00 to 13:00 UTC, 14:00 to 15:00 local) and counters in both
-- sessions. Each sample is (input library, counter table, input description, local time, value, private data, session).
INSERT INTO DB_META_DATA VALUES
    ('2024-05-06 12:00:00', 'OPEN_TIME_UTC', '2024-05-06 12:00:00', 2),
    ('2024-05-06 12:00:00', 'OPEN_TIME_LOCAL', '2024-05-06 14:00:00', 2),
    ('2024-05-06 13:00:00', 'CLOSE_TIME_UTC', '2024-05-06 13:00:00', 2),
    ('2024-05-06 13:00:00', 'CLOSE_TIME_LOCAL', '2024-05-06 15:00:00', 2);

CREATE TEMP TABLE samples (lib TEXT, kind TEXT, descr TEXT, t TEXT, v, pd TEXT, s INTEGER);
INSERT INTO samples VALUES
    ('ACPI-BATTERY', 'ULL', 'ACPI-BATTERY:::THEORETICAL_CAPACITY:mWh:', '10:00', 50000, '0', 1),
    ('ACPI-BATTERY', 'ULL', 'ACPI-BATTERY:::FULL_CHARGE_CAPACITY:mWh:', '10:00', 45000, '0', 1),
    ('ACPI-BATTERY', 'ULL', 'ACPI-BATTERY:::BATTERY_COUNT::', '10:00', 1, '0', 1),
    ('ACPI-BATTERY', 'STRING', 'ACPI-BATTERY:::CHEMISTRY::', '10:00', 'LION', '0', 1),
    ('ACPI-BATTERY', 'ULL', 'ACPI-BATTERY:::THEORETICAL_CAPACITY:mWh:', '14:00', 50000, '0', 2),
    ('ACPI-BATTERY', 'ULL', 'ACPI-BATTERY:::FULL_CHARGE_CAPACITY:mWh:', '14:00', 44000, '0', 2),
    ('ACPI-BATTERY', 'ULL', 'ACPI-BATTERY:::BATTERY_COUNT::', '14:00', 1, '0', 2),
    ('ACPI-BATTERY', 'STRING', 'ACPI-BATTERY:::CHEMISTRY::', '14:00', 'LION', '0', 2),
    ('ACPI-BATTERY', 'ULL', 'ACPI-BATTERY:::AC_DC::', '14:00', 1, '0', 2),
    ('ACPI-BATTERY', 'ULL', 'ACPI-BATTERY:::REMAINING_CAPACITY:%:', '14:00', 80, '0', 2),
    ('ACPI-BATTERY', 'ULL', 'ACPI-BATTERY:::REMAINING_TIME:SECONDS:', '14:00', 4294967295, '0', 2),
    ('ACPI-BATTERY', 'ULL', 'ACPI-BATTERY:::AC_DC::', '14:20', 0, '0', 2),
    ('ACPI-BATTERY', 'ULL', 'ACPI-BATTERY:::REMAINING_CAPACITY:%:', '14:20', 78, '0', 2),
    ('ACPI-BATTERY', 'ULL', 'ACPI-BATTERY:::REMAINING_TIME:SECONDS:', '14:20', 7200, '0', 2),
    ('OSIL', 'ULL', 'OS:::SSTATE_DOWN::', '14:40', 3, '0', 2),
    ('OSIL', 'ULL', 'OS:::SSTATE_UP::', '14:50', 0, '0', 2),

    ('PTDT', 'STRING', 'HW:FW:ACPI:PTDT_TABLE_OEMID::', '14:00', 'INTEL', '0', 2),
    ('PTDT', 'STRING', 'HW:FW:ACPI:PTDT_TABLE_OEM_TABLE_ID::', '14:00', 'PTDT01', '0', 2),
    ('PTDT', 'STRING', 'HW:FW:ACPI:PTDT_TABLE_CREATOR_ID::', '14:00', 'INTL', '0', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:PTDT_TABLE_LENGTH:BYTES:', '14:00', 120, '0', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:PTDT_TABLE_REVISION::', '14:00', 1, '0', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:PTDT_TABLE_CHECKSUM::', '14:00', 42, '0', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:PTDT_TABLE_OEM_REVISION::', '14:00', 2, '0', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:PTDT_TABLE_CREATOR_REVISION::', '14:00', 3, '0', 2),
    ('PTDT', 'STRING', 'HW:FW:ACPI:VERSION_COMPONENT_STRING::', '14:00', 'Retimer', '1', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:VERSION_RECORD_TYPE::', '14:00', 1, '1', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:VERSION_RECORD_LENGTH:BYTES:', '14:00', 48, '1', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:VERSION_REVISION::', '14:00', 1, '1', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:VERSION_RESERVED::', '14:00', 0, '1', 2),
    ('PTDT', 'UUID', 'HW:FW:ACPI:VERSION_ESRT_ID::', '14:00', 5, '1', 2),
    ('PTDT', 'UUID', 'HW:FW:ACPI:VERSION_COMPONENT_ID::', '14:00', 6, '1', 2),
    ('PTDT', 'ULL', 'HW:FW:ACPI:VERSION_VERSION_VALUE::', '14:00', 65538, '1', 2),
    ('PTDT', 'STRING', 'HW:FW:ACPI:HEALTH_DEVICE_PATH::', '14:00', '\_SB.PC00.TRT0', '2', 2),
    ('PTDT', 'STRING', 'HW:FW:ACPI:HEALTH_DECICE_SPECIFIC_DATA::', '14:00', 'A5', '2', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:HEALTH_RECORD_TYPE::', '14:00', 2, '2', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:HEALTH_RECORD_LENGTH:BYTES:', '14:00', 64, '2', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:HEALTH_REVISION::', '14:00', 1, '2', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:HEALTH_RESERVED::', '14:00', 0, '2', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:HEALTH_AMHEALTHY::', '14:00', 1, '2', 2),
    ('PTDT', 'LL', 'HW:FW:ACPI:HEALTH_DEVICE_SPECIFIC_DATA_OFFSET:BYTES:', '14:00', 32, '2', 2),
    ('PTDT', 'UUID', 'HW:FW:ACPI:HEALTH_DEVICE_SIGNATURE::', '14:00', 7, '2', 2),

    ('WIFI', 'STRING', 'NET:WIFI:INTERFACE:STATE::', '10:30', 'CONNECTED', '0', 1),
    ('WIFI', 'STRING', 'NET:WIFI:AP:CONNECTED\INTERFACE_NAME::', '14:00', '4a1f2c3d-1111-2222-3333-444455556666', '0', 2),
    ('WIFI', 'STRING', 'NET:WIFI:INTERFACE:STATE::', '14:00', 'CONNECTED', '0', 2),
    ('WIFI', 'STRING', 'NET:WIFI:AP:CONNECTED\BSSID::', '14:00', 'aa:bb:cc:dd:ee:ff', '0', 2),
    ('WIFI', 'ULL', 'NET:WIFI:AP:CONNECTED\SECURITY::', '14:00', 1, '0', 2),
    ('WIFI', 'ULL', 'NET:WIFI:AP:CONNECTED\LINK_SPEED:Kbps:', '14:00', 866000, '0', 2),
    ('WIFI', 'ULL', 'NET:WIFI:AP:CONNECTED\CYPHER_ALGORITHM::', '14:00', 4, '0', 2),
    ('WIFI', 'ULL', 'NET:WIFI:AP:CONNECTED\AUTHENTICATION_ALGORITHM::', '14:00', 7, '0', 2),
    ('WIFI', 'ULL', 'NET:WIFI:AP:CONNECTED\LEVEL:%:', '14:00', 80, '0', 2),
    ('WIFI', 'STRING', 'NET:WIFI:INTERFACE:ERROR::', '14:10', 'AUTH_TIMEOUT', '0', 2),
    ('WIFI', 'STRING', 'NET:WIFI:INTERFACE:STATE::', '14:30', 'DISCONNECTED', '0', 2),

    ('ICL', 'STRING', 'ICL:::PNPUTIL::', '14:05', 'Installing' || char(13, 10) || 'oem12.inf' || char(13, 10) || 'Done', '0', 2),

    ('OSQUERY', 'STRING', 'OS:QUERY::MOTHERBOARD::', '14:00', 'Manufacturer=Intel' || char(1) || 'Product=NUC', '0', 2),
    ('OSQUERY', 'STRING', 'OS:REGISTRY::BIOS_VERSION::', '14:00', '1.2.3', '0', 2),

    ('PROCESS', 'STRING', 'OS::PROCESS:EXECNAME::', '10:10', 'chrome.exe', '100', 1),
    ('PROCESS', 'STRING', 'OS::PROCESS:VERSION::', '10:10', '120.0', '100', 1),
    ('PROCESS', 'ULL', 'OS::PROCESS:RUNNING_TIME:MS:', '10:10', 60000, '100', 1),
    ('PROCESS', 'DOUBLE', 'OS::PROCESS:USER:SECS:', '10:10', 1.5, '100', 1),
    ('PROCESS', 'STRING', 'OS::PROCESS:EXECNAME::', '14:10', 'chrome.exe', '200', 2),
    ('PROCESS', 'STRING', 'OS::PROCESS:VERSION::', '14:10', '120.0', '200', 2),
    ('PROCESS', 'ULL', 'OS::PROCESS:RUNNING_TIME:MS:', '14:10', 30000, '200', 2),
    ('PROCESS', 'DOUBLE', 'OS::PROCESS:USER:SECS:', '14:10', 0.5, '200', 2),
    ('PROCESS', 'STRING', 'OS::PROCESS:EXECNAME::', '14:20', 'chrome.exe', '201', 2),
    ('PROCESS', 'STRING', 'OS::PROCESS:VERSION::', '14:20', '120.0', '201', 2),
    ('PROCESS', 'ULL', 'OS::PROCESS:RUNNING_TIME:MS:', '14:20', 10000, '201', 2),
    ('PROCESS', 'DOUBLE', 'OS::PROCESS:USER:SECS:', '14:20', 0.25, '201', 2),

    ('CSME', 'ULL', 'FW:VPRO:ME:FWSTS1::', '14:00', 2415919701, '0', 2),
    ('CSME', 'ULL', 'FW:VPRO:ME:FWSTS2::', '14:00', 2197815296, '0', 2),
    ('CSME', 'ULL', 'FW:VPRO:ME:SVN::', '14:00', 3, '0', 2),
    ('CSME', 'STRING', 'FW:VPRO:ME:VERSION::', '14:00', '16.1.25.2049', '0', 2),

    ('AUDIO', 'STRING', 'AUDIODEVICE:::DEVICE_GUID::', '14:10', '{0.0.0.00000000}.{d1}', '0', 2),
    ('AUDIO', 'STRING', 'AUDIODEVICE:::DEVICE_FRIENDLY_NAME::', '14:10', 'DELL U2720Q (Intel Display Audio)', '0', 2),
    ('AUDIO', 'STRING', 'AUDIODEVICE:::DEVICE_JACK_SUBTYPE::', '14:10', 'HDMI', '0', 2),
    ('AUDIO', 'ULL', 'AUDIODEVICE:::DEVICE_STATE::', '14:10', 1, '0', 2),
    ('AUDIO', 'ULL', 'AUDIODEVICE:::DEVICE_FORMAT_CHANNELS::', '14:10', 2, '0', 2),
    ('AUDIO', 'ULL', 'AUDIODEVICE:::DEVICE_FORMAT_BITSPERSAMPLE::', '14:10', 16, '0', 2),
    ('AUDIO', 'ULL', 'AUDIODEVICE:::DEVICE_FORMAT_SAMPLINGRATE::', '14:10', 48000, '0', 2),
    ('AUDIO', 'ULL', 'AUDIODEVICE:::DEVICE_SESSION_STATE::', '14:10', 1, '0', 2),
    ('AUDIO', 'STRING', 'AUDIODEVICE:::DEVICE_GUID::', '14:30', '{0.0.0.00000000}.{d1}', '0', 2),
    ('AUDIO', 'STRING', 'AUDIODEVICE:::DEVICE_FRIENDLY_NAME::', '14:30', 'DELL U2720Q (Intel Display Audio)', '0', 2),
    ('AUDIO', 'STRING', 'AUDIODEVICE:::DEVICE_JACK_SUBTYPE::', '14:30', 'HDMI', '0', 2),
    ('AUDIO', 'ULL', 'AUDIODEVICE:::DEVICE_STATE::', '14:30', 4, '0', 2),
    ('AUDIO', 'ULL', 'AUDIODEVICE:::DEVICE_SESSION_STATE::', '14:30', 0, '0', 2);

-- Inputs are numbered from 100 by description, libraries from 100 by name.
CREATE TEMP VIEW numbered_samples AS SELECT 100 + dense_rank() OVER (ORDER BY descr) AS id_input,
    100 + dense_rank() OVER (ORDER BY lib) AS id_lib, '2024-05-06 ' || t || ':00.000' AS time, * FROM samples;
INSERT INTO INPUT_LIBRARIES (ID_INPUT_LIBRARY, NAME, SESSION_ID) SELECT DISTINCT id_lib, lib, s FROM numbered_samples;
INSERT INTO INPUTS (ID_INPUT, ID_INPUT_LIBRARY, INPUT_DESCRIPTION, SESSION_ID) SELECT DISTINCT id_input, id_lib, descr, s FROM numbered_samples;
INSERT INTO COUNTERS_ULL_TIME_DATA SELECT time, id_input, v, pd, s FROM numbered_samples WHERE kind = 'ULL';
INSERT INTO COUNTERS_LL_TIME_DATA SELECT time, id_input, v, pd, s FROM numbered_samples WHERE kind = 'LL';
INSERT INTO COUNTERS_DOUBLE_TIME_DATA SELECT time, id_input, v, pd, s FROM numbered_samples WHERE kind = 'DOUBLE';
INSERT INTO COUNTERS_STRING_TIME_DATA SELECT time, id_input, v, pd, s FROM numbered_samples WHERE kind = 'STRING';
INSERT INTO COUNTERS_UUID_TIME_DATA SELECT time, id_input, v, pd, s FROM numbered_samples WHERE kind = 'UUID';
