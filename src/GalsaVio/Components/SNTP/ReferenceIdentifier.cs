using System;

namespace GalsaVio.Components.SNTP
{
    /// <summary>
    /// Represents the reference identifier field of an SNTP/NTP packet.
    /// </summary>
    public enum ReferenceIdentifier : uint
    {
        /// <summary>
        /// Uncalibrated local clock.
        /// </summary>
        LOCL = 0x4C4F434C,
        /// <summary>
        /// Calibrated Rubidium/ Caesium clock, GPS, PALPS, WWVB Ft. Collins, CO 60 kHz LF radio.
        /// </summary>
        PPS = 0x50505300,
        /// <summary>
        /// NIST dialup modem service.
        /// </summary>
        ACTS = 0x41435453,
        /// <summary>
        /// USNO/ TSNC modem service.
        /// </summary>
        USNO = 0x55534E4F,
        /// <summary>
        /// PTB (Germany) modem service.
        /// </summary>
        PTB = 0x50544200,
        /// <summary>
        /// Allouis (France) Radio 164 kHz.
        /// </summary>
        TDF = 0x54444600,
        /// <summary>
        /// Mainflingen (Germany) Radio 77.5 kHz.
        /// </summary>
        DCF = 0x44434600,
        /// <summary>
        /// Rugby (UK) Radio 60 kHz.
        /// </summary>
        MSF = 0x4D534600,
        /// <summary>
        /// Ft. Collins (US) Radio 2.5, 5, 10, 15, 20 MHz.
        /// </summary>
        WWV = 0x57575600,
        /// <summary>
        /// Ft. Collins (US) Radio 60 kHz.
        /// </summary>
        WWVB = 0x57575642,
        /// <summary>
        /// Kauai Hawaii (US) Radio 2.5, 5, 10, 15 MHz.
        /// </summary>
        WWVH = 0x57575648,
        /// <summary>
        /// Ottawa (Canada) Radio 3330, 7335, 14670 kHz.
        /// </summary>
        CHU = 0x43485500,
        /// <summary>
        /// LORAN-C radionavigation system.
        /// </summary>
        LORC = 0x4C4F5243,
        /// <summary>
        /// OMEGA radionavigation system.
        /// </summary>
        OMEG = 0x4F4D4547,
        /// <summary>
        /// Global Positioning Service.
        /// </summary>
        GPS = 0x47505300,
        /// <summary>
        /// Geostationary Orbit Environment Satellite.
        /// </summary>
        GOES = 0x47454F53
    }
}
