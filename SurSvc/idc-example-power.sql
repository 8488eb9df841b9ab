-- Load after idc-example.sql: a fourth session (2024-05-07 08:00 to 09:00 UTC) for the policy-driven tasks
-- (025, 029, 037, 041, 047): power source and display changes, foreground apps, process CPU, HW metrics and FPS.
INSERT INTO DB_META_DATA VALUES
    ('2024-05-07 08:00:00', 'OPEN_TIME_UTC', '2024-05-07 08:00:00', 4),
    ('2024-05-07 08:00:00', 'OPEN_TIME_LOCAL', '2024-05-07 10:00:00', 4),
    ('2024-05-07 09:00:00', 'CLOSE_TIME_UTC', '2024-05-07 09:00:00', 4),
    ('2024-05-07 09:00:00', 'CLOSE_TIME_LOCAL', '2024-05-07 11:00:00', 4);

INSERT INTO INPUT_LIBRARIES VALUES
    (1401, 'FOREGROUND_WINDOW', 'foreground_window.dll', '1.0', '', '2024-05-07 08:00:00', NULL, 0, 4),
    (1402, 'OSIL', 'osil.dll', '1.0', '', '2024-05-07 08:00:00', NULL, 0, 4),
    (1403, 'HWIL', 'hwil.dll', '1.0', '', '2024-05-07 08:00:00', NULL, 0, 4);

INSERT INTO INPUTS VALUES
    (1401, 1401, 0, 0, 'FOREGROUND_APP', 'OS:::FOREGROUND_APP::', 4, '2024-05-07 08:00:00', '', 4),
    (1402, 1401, 0, 0, 'WINDOW_WIDTH', 'OS:::FOREGROUND_WINDOW_WIDTH:PIXELS:', 1, '2024-05-07 08:00:00', '', 4),
    (1403, 1401, 0, 0, 'WINDOW_HEIGHT', 'OS:::FOREGROUND_WINDOW_HEIGHT:PIXELS:', 1, '2024-05-07 08:00:00', '', 4),
    (1404, 1401, 0, 0, 'DISPLAY_SIZE', 'OS:::FOREGROUND_DISPLAY_SIZE:PIXELS:', 1, '2024-05-07 08:00:00', '', 4),
    (1405, 1401, 0, 0, 'DESKTOP_SURFACE', 'OS:::DESKTOP_SURFACE_SIZE:PIXELS:', 1, '2024-05-07 08:00:00', '', 4),
    (1406, 1402, 0, 0, 'AC_DC', 'ACPI-BATTERY:::AC_DC::', 1, '2024-05-07 08:00:00', '', 4),
    (1407, 1402, 0, 0, 'DISPLAY_ON', 'OS:::DISPLAY_ON::', 1, '2024-05-07 08:00:00', '', 4),
    (1415, 1402, 0, 0, 'DISPLAY_OFF', 'OS:::DISPLAY_OFF::', 1, '2024-05-07 08:00:00', '', 4),
    (1408, 1402, 0, 0, 'PROCESS_CPU', 'OS::PROCESS:CPU_UTILIZATION:PERCENT:', 2, '2024-05-07 08:00:00', '', 4),
    (1409, 1403, 0, 0, 'CPUID', 'HW_META:::CPUID::', 2, '2024-05-07 08:00:00', '', 4),
    (1410, 1403, 0, 0, 'BASETDP', 'HW_META:::BASETDP:WATTS:', 2, '2024-05-07 08:00:00', '', 4),
    (1411, 1403, 0, 0, 'C0', 'HW::CORE:C0:PERCENT:', 2, '2024-05-07 08:00:00', '', 4),
    (1412, 1403, 0, 0, 'PKG_RAP', 'HW::PACKAGE:RAP:WATTS:', 2, '2024-05-07 08:00:00', '', 4),
    (1413, 1402, 0, 0, 'FPS', 'OS:GFX:TRACE:GFX_PERF:FPS:PID', 2, '2024-05-07 08:00:00', '', 4),
    (1414, 1402, 0, 0, 'FPS_SIGNAL', 'OS:GFX:MATH:GFX_PERF:FPS:', 2, '2024-05-07 08:00:00', '', 4);

-- DC with the display on from 08:00, display off at 08:30, on again on AC at 08:40.
INSERT INTO COUNTERS_ULL_TIME_DATA VALUES
    ('2024-05-07 08:00:00.000', 1406, 0, '0', 4), ('2024-05-07 08:00:00.000', 1407, 1, '0', 4),
    ('2024-05-07 08:30:00.000', 1415, 1, '0', 4),
    ('2024-05-07 08:40:00.000', 1407, 1, '0', 4), ('2024-05-07 08:40:00.000', 1406, 1, '0', 4);

-- Foreground: a full-screen game (pid 4242) at 08:00, a small notepad window at 08:10, the game again at 08:45.
INSERT INTO COUNTERS_STRING_TIME_DATA VALUES
    ('2024-05-07 08:00:00.000', 1401, 'game.exe:Game', '4242', 4),
    ('2024-05-07 08:10:00.000', 1401, 'notepad.exe:Notes', '5151', 4),
    ('2024-05-07 08:45:00.000', 1401, 'game.exe:Game', '4242', 4);
INSERT INTO COUNTERS_ULL_TIME_DATA VALUES
    ('2024-05-07 08:00:00.000', 1402, 1920, '4242', 4), ('2024-05-07 08:00:00.000', 1403, 1080, '4242', 4),
    ('2024-05-07 08:00:00.000', 1404, 2073600, '4242', 4), ('2024-05-07 08:00:00.000', 1405, 2073600, '4242', 4),
    ('2024-05-07 08:10:00.000', 1402, 640, '5151', 4), ('2024-05-07 08:10:00.000', 1403, 480, '5151', 4),
    ('2024-05-07 08:10:00.000', 1404, 2073600, '5151', 4), ('2024-05-07 08:10:00.000', 1405, 2073600, '5151', 4),
    ('2024-05-07 08:45:00.000', 1402, 1920, '4242', 4), ('2024-05-07 08:45:00.000', 1403, 1080, '4242', 4),
    ('2024-05-07 08:45:00.000', 1404, 2073600, '4242', 4), ('2024-05-07 08:45:00.000', 1405, 2073600, '4242', 4);

-- CPU utilization per process, the CPU (CPUID 0x806EA), base TDP, core C0 residency and package power.
INSERT INTO COUNTERS_DOUBLE_TIME_DATA VALUES
    ('2024-05-07 08:05:00.000', 1408, 50, 'game.exe', 4), ('2024-05-07 08:06:00.000', 1408, 70, 'game.exe', 4),
    ('2024-05-07 08:05:00.000', 1408, 5, 'svchost.exe', 4), ('2024-05-07 08:06:00.000', 1408, 3, 'svchost.exe', 4),
    ('2024-05-07 08:20:00.000', 1408, 20, 'SearchIndexer.exe', 4), ('2024-05-07 08:20:00.000', 1408, 2, 'notepad.exe', 4),
    ('2024-05-07 08:00:00.000', 1409, 526058, '0', 4), ('2024-05-07 08:00:00.000', 1410, 15, '0', 4),
    ('2024-05-07 08:01:00.000', 1411, 10, '1', 4), ('2024-05-07 08:02:00.000', 1411, 20, '1', 4),
    ('2024-05-07 08:03:00.000', 1411, 30, '1', 4), ('2024-05-07 08:04:00.000', 1411, 80, '1', 4),
    ('2024-05-07 08:41:00.000', 1411, 90, '1', 4), ('2024-05-07 08:42:00.000', 1411, 95, '1', 4),
    ('2024-05-07 08:05:00.000', 1412, 5, '1', 4), ('2024-05-07 08:06:00.000', 1412, 12, '1', 4),
    ('2024-05-07 08:50:00.000', 1412, 20, '1', 4);

-- The game's FPS each second from 08:00:00 to 08:00:59: 30 in its menus, 60 while playing (20 s to 49 s), where
-- the FPS signal (its variation) is low.
WITH RECURSIVE s(n) AS (SELECT 0 UNION ALL SELECT n + 1 FROM s WHERE n < 59)
INSERT INTO COUNTERS_DOUBLE_TIME_DATA
    SELECT strftime('%Y-%m-%d %H:%M:%f', '2024-05-07 08:00:00', '+' || n || ' seconds'), 1413,
        CASE WHEN n BETWEEN 20 AND 49 THEN 60 ELSE 30 END, '4242', 4 FROM s
    UNION ALL
    SELECT strftime('%Y-%m-%d %H:%M:%f', '2024-05-07 08:00:00', '+' || n || ' seconds'), 1414,
        CASE WHEN n BETWEEN 20 AND 49 THEN 1 ELSE 20 END, '0', 4 FROM s;
