/*
 * Declares the shared enums for operating mode, generation type and the generation, calculation,
 * instrument and battery-adjust states, plus a timer mode and a struct of timer period bounds;
 * none of them carries behavior.
 */
using System;

namespace Utility
{
    public enum OPERATION_MODE
    {
        /// <summary>
        /// DISCHARGING is first, so it has value 0 and is what an uninitialized OPERATION_MODE
        /// field holds.
        /// </summary>
        DISCHARGING, CHARGING
    }

    public enum GENERATE_TYPE
    {
        GTYPE_NOEN, GTYPE_CHARGE, GTYPE_DISCHARGE, GTYPE_DISCHARGE_CHARGE, GTYPE_MEASURE
    }

    public enum GENERATE_STATE
    {
        GSTATE_INIT, GSTATE_CHARGE, GSTATE_DISCHARGE, GSTATE_DISCHARGE_OCV, GSTATE_RELAX, GSTATE_BATADJ, GSTATE_HALT, GSTATE_DONE
    }

    public enum CALCULATE_STATE
    {
        CAL_INIT, CAL_START, CAL_STOP, CAL_ADJUST, CAL_RELAX, CAL_RELAX_DONE, CAL_DONE,
        /// <summary>
        /// This row keeps counting from the line above, so IDLE is 7.
        /// </summary>
        IDLE, READY, RUNNING, ERROR_INITIAL_VOLT, STOPPED_BY_REACH_LIMIT, DONE_DIFFERENCE, DONE_WHOLE, DONE_PROFILING
    }

    public enum INSTRUMENT_STATE
    {
        NONE, READY, ACT, ERROR, DISABLE, DISABLE_OUTPUT, SET_VALUE, READING
    }

    public enum BATTERY_ADJUST_STATE
    {
        INIT, CHARGE, DISCHARGE, RELAX, DONE, READY, CHARGING, DISCHARGING, RELAXING
    }

    public enum TimerMode
    {
        OneShot, Periodic
    }

    /// <summary>
    /// Period bounds for a timer; the unit is not stated here.
    /// </summary>
    public struct TimerCaps
    {
        public Int32 periodMin;
        public Int32 periodMax;
    }
}
