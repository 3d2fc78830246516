namespace MagnuM
{
    /// <summary>
    /// Commands take sequential values from Ping = 0 (ProtectionOn = 1, AdditionalChannel_2_off =
    /// 13, SaveSensors = 28, Horn = 40). They reach IAlarmSystemBridge and IProtocol as UInt64 values.
    /// Inserting or reordering members therefore changes the numbers of every later command. These
    /// are not flags.
    /// </summary>
    public enum EMotoCommands : ulong
    {
        /// <summary>
        /// Проверка доступности системы
        /// </summary>
        Ping,

        /// <summary>
        /// Охрана вкл. (команда с телефона 1)
        /// </summary>
        ProtectionOn,

        /// <summary>
        /// Охрана выкл. (команда с телефона 1)
        /// </summary>
        ProtectionOff,

        /// <summary>
        /// Поиск вкл. (работа LED согласно алгоритму поиска), внешняя световая и звуковая сигнализация не активны
        /// </summary>
        SearchOn,

        /// <summary>
        /// Поиск выкл., система переходит в режим тревоги
        /// </summary>
        SearchOff,
        
        /// <summary>
        /// Тревога вкл. (с активными СВ нагрузками)
        /// </summary>
        AlarmOn,

        /// <summary>
        /// Тревога выкл.
        /// </summary>
        AlarmOff,

        /// <summary>
        /// Отмена авто-постановки на охрану (Tax.ApIA min сек. неподвижности объекта)
        /// </summary>
        CancelAutoSetProtection,

        /// <summary>
        /// Блокировка двигателя
        /// </summary>
        BlockEngine,

        /// <summary>
        /// Разблокировка двигателя
        /// </summary>
        UnblockEngine,

        /// <summary>
        /// Активация дополнительного канала 1
        /// </summary>
        AdditionalChannel_1_on,

        /// <summary>
        /// Дезактивация дополнительного канала 1
        /// </summary>
        AdditionalChannel_1_off,

        /// <summary>
        /// Активация дополнительного канала 2
        /// </summary>
        AdditionalChannel_2_on,

        /// <summary>
        /// Дезактивация дополнительного канала 2
        /// </summary>
        AdditionalChannel_2_off,

        /// <summary>
        /// Values continue in sequence after AdditionalChannel_2_off: ServiceModeOn is 14.
        /// </summary>
        ServiceModeOn,
        ServiceModeOff,

        AhjOn,
        AhjOff,

        RequestCoordinatesFromSMS,
        RequestCoordinatesFromMMS,
        RequestCoordinatesFromGPS,

        /// <summary>
        /// The sensor commands take values 21 to 24.
        /// </summary>
        SENS_SHOCK_W,
        SENS_SHOCK_M,
        SENS_TILT_W,
        SENS_TILT_M,

        DISTANCE,
        SENSLEVS,

        SavePhones,
        SaveSensors,

        ProtectionMainOn,
        ProtectionMainOff,
        ApartionDistanceOn,
        ApartionDistanceOff,
        AlarmDataReset,
        CanDataReset,
        BatteryDataReset,
        EngineMainOn,
        Push,
        SensorPush,
        Signalization,
        Horn
    }
}
