// Stand-in for verifCRC.dll: frmPIVOINE.CalcCtlVersion signs this file as part of the
// installation, but no code of the program calls into it. This empty assembly exists only so
// that the install folder holds it; the ANO-HOSP keys are checked by crcmagic.dll (MagicSign).
