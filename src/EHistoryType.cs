namespace MagnuM
{
    /// <summary>
    /// Values come from position: Kick is 0 and Undefined is 18. Inserting a member before
    /// Undefined shifts every value after it. Undefined is last, so it is not the default value.
    /// </summary>
    public enum EHistoryType
    {
        Kick,             // глобальный удар @@
        Skew,             // возможный перекос объекта @@
        Movement,         // движение (проверка по типу событий SENSOR_TEST_MOVEMENT_...://!!!
        Move,             // начало движения, по идее, вызвано дерганием ACC
        Cofr_1,           // отслеживание движения "Сцепление фары"
        Cofr_2,           // отслеживание движения "Корпус фары"
        Step,             // ложная тревога, определяется, как движение корпуса без работающего двигателя
        Ignition,         // перехват любого сигнала с контакта идгнтиции
        AccOff,           // сброс любых ложных тревог через переключение аналоговых входов
        GSMproblem,       // Отсутстие GSM
        ProtectionOff,    // Снятие с охраны.
        AlarmDistantion,  // Тревога с удаленным извещением
        Ahj,              // Вскрытие ящика
        PositionChanged,  // Изменние позиции системы
        AccLow,           // замыкание шлейфа
        AccOn,            // размыкание AccOff
        Code,             // Ввод кода
        Brake,            // Сработка датчика тормоза
        Undefined
    }
}
