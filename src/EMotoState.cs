using System;

namespace MagnuM
{
	/// <summary>
	/// Each member is one bit of the 64-bit IAlarmSystem.State value, and the bit numbers match the
	/// per-member comments. Test a bit with (State &amp; (ulong)EMotoState.Alarm) != 0. Several
	/// bits can be set together. None means no bit is set. Bits above 13 have no member.
	/// </summary>
	[Flags]
    public enum EMotoState : ulong
    {
        /// <summary>
        /// None is 0 because it is the first member and has no initializer.
        /// </summary>
        None,
        /// <summary>
        /// бит 0 = двигатель Ok (не заблокирован)
        /// </summary>
        EngineBlocked = 1 << 0,
        /// <summary>
        /// бит 1 = двигатель работает N/S
        /// </summary>
        EngineRunning = 1 << 1,
        /// <summary>
        /// бит 2 = «тревога» N/S
        /// </summary>
        Alarm = 1 << 2,
        /// <summary>
        /// бит 3 = режим «обслуживание» N/S
        /// </summary>
        ServiceMode = 1 << 3,
        /// <summary>
        /// бит 4 = режим «охрана» N/S
        /// </summary>
        Protection = 1 << 4,
        /// <summary>
        /// бит 5 = режим «Авто постановка на охрану» (1 — активен/0 — отменён)
        /// </summary>
        AutoSetProtection = 1 << 5,
        /// <summary>
        /// бит 6 = Вскрытие ящика (0 — контакт замкнут/1 — разомкнут)
        /// </summary>
        Ahj = 1 << 6,
        /// <summary>
        /// бит 7 = дополнительный канал 1 (0 — неактивен/1 — активен)
        /// </summary>
        AdditionalChannel_1 = 1 << 7,
        /// <summary>
        /// бит 8 = дополнительный канал 2 (0 — неактивен/1 — активен)
        /// </summary>
        AdditionalChannel_2 = 1 << 8,
        /// <summary>
        /// бит 9 = контроль передней фары «сцепление» (——-)
        /// </summary>
        Cofr_1 = 1 << 9,
        /// <summary>
        /// бит 10 = контроль передней фары «корпус» (——-)
        /// </summary>
        Cofr_2 = 1 << 10,
        /// <summary>
        /// бит 11 = контроль ног (——-)
        /// </summary>
        Step = 1 << 11,
        /// <summary>
        /// бит 12 = контроль тормоза (——-)
        /// </summary>
        Brake = 1 << 12,
        /// <summary>
        /// бит 13 = состояние контакта зажигания (0 — ВЫКЛ/1 — ВКЛ) N/S
        /// </summary>
        Ignition = 1 << 13
    }
}
