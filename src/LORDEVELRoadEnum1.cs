/*
 * Lists import source kinds; HintData passes HintCAD when importing its main road.
 */
using LORDEVEL.PublicFunc.EICADData;
using LORDEVEL.PublicFunc.BMData;
using LORDEVEL.PublicData;

namespace LORDEVEL.PublicFunc
{
    public enum LORDEVELRoadEnum1
    {
        BM, EICAD, DICAD, HintCAD,TSCDY,JinSiLu
    }

}
