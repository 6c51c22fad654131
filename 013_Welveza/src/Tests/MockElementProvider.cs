/*
 * Serves a fixed table of chemical elements and their isotopes through IElementProvider, so tests
 * can resolve elements without an outside data source. The constructor builds the table once into
 * a private array, and every lookup reads that same array. Lookups by atomic number or by symbol
 * scan the array for the first match and turn a miss into UnknownElementException. The overloads
 * that take a fixed isotope number first resolve the element in the usual way. They then pass it
 * to CreateFixedIsotopeElement, which builds a new element with a single isotope and a symbol that
 * carries the mass number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TopDownProteomics.Chemistry;

namespace Welveza.Tests;

/// <summary>
/// Implements IElementProvider with in-memory data only; each instance builds and holds its own
/// copy of the table, so instances share no state.
/// </summary>
public class MockElementProvider : IElementProvider
{
    /// <summary>
    /// Holds one entry per supported atomic number, in ascending order; it is set once in the
    /// constructor and never modified afterwards. Atomic numbers 43, 61 and 84 through 89 are
    /// absent, so looking any of them up fails.
    /// </summary>
    private Element[] _elements;

    public MockElementProvider()
    {
        // The table has to be built here, because every lookup method reads _elements without
        // checking it for null.
        _elements = CreateElementArray();
    }

    /// <summary>
    /// Returns a new array on each call. Each Isotope gets a mass, a neutron count and a third
    /// value, which CreateFixedIsotopeElement replaces with 1.0 when an isotope stands alone.
    /// </summary>
    private Element[] CreateElementArray()
    {
        // In each entry the neutron count must equal the isotope's mass number minus the atomic
        // number, because CreateFixedIsotopeElement finds isotopes that way: for beryllium, mass
        // number 9 minus atomic number 4 gives the listed count of 5. Each atomic number and each
        // symbol appears once, so First in the lookups returns the only match there is.
        return new Element[]{
            new Element(1,"H","Hydrogen",new List<Isotope>{new Isotope(1.00782503207,0,0.999885),new Isotope(2.0141017778,1,0.000115)}),
            new Element(2,"He","Helium",new List<Isotope>{new Isotope(3.0160293191,1,1.34e-06),new Isotope(4.00260325415,2,0.99999866)}),
            new Element(3,"Li","Lithium",new List<Isotope>{new Isotope(6.015122795,3,0.0759),new Isotope(7.01600455,4,0.9241)}),
            new Element(4,"Be","Beryllium",new List<Isotope>{new Isotope(9.0121822,5,1.0)}),
            new Element(5,"B","Boron",new List<Isotope>{new Isotope(10.012937,5,0.199),new Isotope(11.0093054,6,0.801)}),
            new Element(6,"C","Carbon",new List<Isotope>{new Isotope(12.0,6,0.9893),new Isotope(13.0033548378,7,0.0107)}),
            new Element(7,"N","Nitrogen",new List<Isotope>{new Isotope(14.0030740048,7,0.99636),new Isotope(15.0001088982,8,0.00364)}),
            new Element(8,"O","Oxygen",new List<Isotope>{new Isotope(15.99491461956,8,0.99757),new Isotope(16.9991317,9,0.00038),new Isotope(17.999161,10,0.00205)}),
            new Element(9,"F","Fluorine",new List<Isotope>{new Isotope(18.99840322,10,1.0)}),
            new Element(10,"Ne","Neon",new List<Isotope>{new Isotope(19.9924401754,10,0.9048),new Isotope(20.99384668,11,0.0027),new Isotope(21.991385114,12,0.0925)}),
            new Element(11,"Na","Sodium",new List<Isotope>{new Isotope(22.9897692809,12,1.0)}),
            new Element(12,"Mg","Magnesium",new List<Isotope>{new Isotope(23.9850417,12,0.7899),new Isotope(24.98583692,13,0.1),new Isotope(25.982592929,14,0.1101)}),
            new Element(13,"Al","Aluminum",new List<Isotope>{new Isotope(26.98153863,14,1.0)}),
            new Element(14,"Si","Silicon",new List<Isotope>{new Isotope(27.9769265325,14,0.92223),new Isotope(28.9764947,15,0.04685),new Isotope(29.97377017,16,0.03092)}),
            new Element(15,"P","Phosphorus",new List<Isotope>{new Isotope(30.97376163,16,1.0)}),
            new Element(16,"S","Sulfur",new List<Isotope>{new Isotope(31.972071,16,0.9499),new Isotope(32.97145876,17,0.0075),new Isotope(33.9678669,18,0.0425),new Isotope(35.0,19,0.0),new Isotope(35.96708076,20,0.0001)}),
            new Element(17,"Cl","Chlorine",new List<Isotope>{new Isotope(34.96885268,18,0.7576),new Isotope(36.96590259,20,0.2424)}),
            new Element(18,"Ar","Argon",new List<Isotope>{new Isotope(35.967545106,18,0.003365),new Isotope(37.9627324,20,0.000632),new Isotope(39.9623831225,22,0.996003)}),
            new Element(19,"K","Potassium",new List<Isotope>{new Isotope(38.96370668,20,0.932581),new Isotope(39.96399848,21,0.000117),new Isotope(40.96182576,22,0.067302)}),
            new Element(20,"Ca","Calcium",new List<Isotope>{new Isotope(39.96259098,20,0.96941),new Isotope(41.95861801,22,0.00647),new Isotope(42.9587666,23,0.00135),new Isotope(43.9554818,24,0.02086),new Isotope(45.9536926,26,0.00004),new Isotope(47.952534,28,0.00187)}),
            new Element(21,"Sc","Scandium",new List<Isotope>{new Isotope(44.9559119,24,1.0)}),
            new Element(22,"Ti","Titanium",new List<Isotope>{new Isotope(45.9526316,24,0.0825),new Isotope(46.9517631,25,0.0744),new Isotope(47.9479463,26,0.7372),new Isotope(48.94787,27,0.0541),new Isotope(49.9447912,28,0.0518)}),
            new Element(23,"V","Vanadium",new List<Isotope>{new Isotope(49.9471585,27,0.0025),new Isotope(50.9439595,28,0.9975)}),
            new Element(24,"Cr","Chromium",new List<Isotope>{new Isotope(49.9460442,26,0.04345),new Isotope(51.9405075,28,0.83789),new Isotope(52.9406494,29,0.09501),new Isotope(53.9388804,30,0.02365)}),
            new Element(25,"Mn","Manganese",new List<Isotope>{new Isotope(54.9380451,30,1.0)}),
            new Element(26,"Fe","Iron",new List<Isotope>{new Isotope(53.9396105,28,0.05845),new Isotope(55.9349375,30,0.91754),new Isotope(56.935394,31,0.02119),new Isotope(57.9332756,32,0.00282)}),
            new Element(27,"Co","Cobalt",new List<Isotope>{new Isotope(58.933195,32,1.0)}),
            new Element(28,"Ni","Nickel",new List<Isotope>{new Isotope(57.9353429,30,0.680769),new Isotope(59.9307864,32,0.262231),new Isotope(60.931056,33,0.011399),new Isotope(61.9283451,34,0.036345),new Isotope(63.927966,36,0.009256)}),
            new Element(29,"Cu","Copper",new List<Isotope>{new Isotope(62.9295975,34,0.6915),new Isotope(64.9277895,36,0.3085)}),
            new Element(30,"Zn","Zinc",new List<Isotope>{new Isotope(63.9291422,34,0.48268),new Isotope(65.9260334,36,0.27975),new Isotope(66.9271273,37,0.04102),new Isotope(67.9248442,38,0.19024),new Isotope(69.9253193,40,0.00631)}),
            new Element(31,"Ga","Gallium",new List<Isotope>{new Isotope(68.9255736,38,0.60108),new Isotope(70.9247013,40,0.39892)}),
            new Element(32,"Ge","Germanium",new List<Isotope>{new Isotope(69.9242474,38,0.2038),new Isotope(71.9220758,40,0.2731),new Isotope(72.9234589,41,0.0776),new Isotope(73.9211778,42,0.3672),new Isotope(75.9214026,44,0.0783)}),
            new Element(33,"As","Arsenic",new List<Isotope>{new Isotope(74.9215965,42,1.0)}),
            new Element(34,"Se","Selenium",new List<Isotope>{new Isotope(73.9224764,40,0.0089),new Isotope(75.9192136,42,0.0937),new Isotope(76.919914,43,0.0763),new Isotope(77.9173091,44,0.2377),new Isotope(79.9165213,46,0.4961),new Isotope(81.9166994,48,0.0873)}),
            new Element(35,"Br","Bromine",new List<Isotope>{new Isotope(78.9183371,44,0.5069),new Isotope(80.9162906,46,0.4931)}),
            new Element(36,"Kr","Krypton",new List<Isotope>{new Isotope(77.9203648,42,0.00355),new Isotope(79.916379,44,0.02286),new Isotope(81.9134836,46,0.11593),new Isotope(82.914136,47,0.1150),new Isotope(83.911507,48,0.56987),new Isotope(85.91061073,50,0.17279)}),
            new Element(37,"Rb","Rubidium",new List<Isotope>{new Isotope(84.911789738,48,0.7217),new Isotope(86.909180527,50,0.2783)}),
            new Element(38,"Sr","Strontium",new List<Isotope>{new Isotope(83.913425,46,0.0056),new Isotope(85.9092602,48,0.0986),new Isotope(86.9088771,49,0.0700),new Isotope(87.9056121,50,0.8258)}),
            new Element(39,"Y","Yttrium",new List<Isotope>{new Isotope(88.9058483,50,1.0)}),
            new Element(40,"Zr","Zirconium",new List<Isotope>{new Isotope(89.9047044,50,0.5145),new Isotope(90.9056458,51,0.1122),new Isotope(91.9050408,52,0.1715),new Isotope(93.9063152,54,0.1738),new Isotope(95.9082734,56,0.0280)}),
            new Element(41,"Nb","Niobium",new List<Isotope>{new Isotope(92.9063781,52,1.0)}),
            new Element(42,"Mo","Molybdenum",new List<Isotope>{new Isotope(91.906811,50,0.1477),new Isotope(93.9050883,52,0.0923),new Isotope(94.9058421,53,0.1590),new Isotope(95.9046795,54,0.1668),new Isotope(96.9060215,55,0.0956),new Isotope(97.9054082,56,0.2419),new Isotope(99.907477,58,0.0967)}),
            new Element(44,"Ru","Ruthenium",new List<Isotope>{new Isotope(95.907598,52,0.0554),new Isotope(97.905287,54,0.0187),new Isotope(98.9059393,55,0.1276),new Isotope(99.9042195,56,0.1260),new Isotope(100.9055821,57,0.1706),new Isotope(101.9043493,58,0.3155),new Isotope(103.905433,60,0.1862)}),
            new Element(45,"Rh","Rhodium",new List<Isotope>{new Isotope(102.905504,58,1.0)}),
            new Element(46,"Pd","Palladium",new List<Isotope>{new Isotope(101.905609,56,0.0102),new Isotope(103.904036,58,0.1114),new Isotope(104.905085,59,0.2233),new Isotope(105.903486,60,0.2733),new Isotope(107.903892,62,0.2646),new Isotope(109.905153,64,0.1172)}),
            new Element(47,"Ag","Silver",new List<Isotope>{new Isotope(106.905097,60,0.51839),new Isotope(108.904752,62,0.48161)}),
            new Element(48,"Cd","Cadmium",new List<Isotope>{new Isotope(105.906459,58,0.0125),new Isotope(107.904184,60,0.0089),new Isotope(109.9030021,62,0.1249),new Isotope(110.9041781,63,0.1280),new Isotope(111.9027578,64,0.2413),new Isotope(112.9044017,65,0.1222),new Isotope(113.9033585,66,0.2873),new Isotope(115.904756,68,0.0749)}),
            new Element(49,"In","Indium",new List<Isotope>{new Isotope(112.904058,64,0.0429),new Isotope(114.903878,66,0.9571)}),
            new Element(50,"Sn","Tin",new List<Isotope>{new Isotope(111.904818,62,0.0097),new Isotope(113.902779,64,0.0066),new Isotope(114.903342,65,0.0034),new Isotope(115.901741,66,0.1454),new Isotope(116.902952,67,0.0768),new Isotope(117.901603,68,0.2422),new Isotope(118.903308,69,0.0859),new Isotope(119.9021947,70,0.3258),new Isotope(121.903439,72,0.0463),new Isotope(123.9052739,74,0.0579)}),
            new Element(51,"Sb","Antimony",new List<Isotope>{new Isotope(120.9038157,70,0.5721),new Isotope(122.904214,72,0.4279)}),
            new Element(52,"Te","Tellurium",new List<Isotope>{new Isotope(119.90402,68,0.0009),new Isotope(121.9030439,70,0.0255),new Isotope(122.90427,71,0.0089),new Isotope(123.9028179,72,0.0474),new Isotope(124.9044307,73,0.0707),new Isotope(125.9033117,74,0.1884),new Isotope(127.9044631,76,0.3174),new Isotope(129.9062244,78,0.3408)}),
            new Element(53,"I","Iodine",new List<Isotope>{new Isotope(126.904473,74,1.0)}),
            new Element(54,"Xe","Xenon",new List<Isotope>{new Isotope(123.905893,70,0.000952),new Isotope(125.904274,72,0.00089),new Isotope(127.9035313,74,0.019102),new Isotope(128.9047794,75,0.264006),new Isotope(129.903508,76,0.04071),new Isotope(130.9050824,77,0.212324),new Isotope(131.9041535,78,0.269086),new Isotope(133.9053945,80,0.104357),new Isotope(135.907219,82,0.088573)}),
            new Element(55,"Cs","Cesium",new List<Isotope>{new Isotope(132.905451933,78,1.0)}),
            new Element(56,"Ba","Barium",new List<Isotope>{new Isotope(129.9063208,74,0.00106),new Isotope(131.9050613,76,0.00101),new Isotope(133.9045084,78,0.02417),new Isotope(134.9056886,79,0.06592),new Isotope(135.9045759,80,0.07854),new Isotope(136.9058274,81,0.11232),new Isotope(137.9052472,82,0.71698)}),
            new Element(57,"La","Lanthanum",new List<Isotope>{new Isotope(137.907112,81,0.0009),new Isotope(138.9063533,82,0.9991)}),
            new Element(58,"Ce","Cerium",new List<Isotope>{new Isotope(135.907172,78,0.00185),new Isotope(137.905991,80,0.00251),new Isotope(139.9054387,82,0.8845),new Isotope(141.909244,84,0.11114)}),
            new Element(59,"Pr","Praseodymium",new List<Isotope>{new Isotope(140.9076528,82,1.0)}),
            new Element(60,"Nd","Neodymium",new List<Isotope>{new Isotope(141.9077233,82,0.272),new Isotope(142.9098143,83,0.122),new Isotope(143.9100873,84,0.238),new Isotope(144.9125736,85,0.083),new Isotope(145.9131169,86,0.172),new Isotope(147.916893,88,0.057),new Isotope(149.920891,90,0.056)}),
            new Element(62,"Sm","Samarium",new List<Isotope>{new Isotope(143.911999,82,0.0307),new Isotope(146.9148979,85,0.1499),new Isotope(147.9148227,86,0.1124),new Isotope(148.9171847,87,0.1382),new Isotope(149.9172755,88,0.0738),new Isotope(151.9197324,90,0.2675),new Isotope(153.9222093,92,0.2275)}),
            new Element(63,"Eu","Europium",new List<Isotope>{new Isotope(150.9198502,88,0.4781),new Isotope(152.9212303,90,0.5219)}),
            new Element(64,"Gd","Gadolinium",new List<Isotope>{new Isotope(151.919791,88,0.0020),new Isotope(153.9208656,90,0.0218),new Isotope(154.922622,91,0.1480),new Isotope(155.9221227,92,0.2047),new Isotope(156.9239601,93,0.1565),new Isotope(157.9241039,94,0.2484),new Isotope(159.9270541,96,0.2186)}),
            new Element(65,"Tb","Terbium",new List<Isotope>{new Isotope(158.9253468,94,1.0)}),
            new Element(66,"Dy","Dysprosium",new List<Isotope>{new Isotope(155.924283,90,0.00056),new Isotope(157.924409,92,0.00095),new Isotope(159.9251975,94,0.02329),new Isotope(160.9269334,95,0.18889),new Isotope(161.9267984,96,0.25475),new Isotope(162.9287312,97,0.24896),new Isotope(163.9291748,98,0.28260)}),
            new Element(67,"Ho","Holmium",new List<Isotope>{new Isotope(164.9303221,98,1.0)}),
            new Element(68,"Er","Erbium",new List<Isotope>{new Isotope(161.928778,94,0.00139),new Isotope(163.9292,96,0.01601),new Isotope(165.9302931,98,0.33503),new Isotope(166.9320482,99,0.22869),new Isotope(167.9323702,100,0.26978),new Isotope(169.9354643,102,0.1491)}),
            new Element(69,"Tm","Thulium",new List<Isotope>{new Isotope(168.9342133,100,1.0)}),
            new Element(70,"Yb","Ytterbium",new List<Isotope>{new Isotope(167.933897,98,0.0013),new Isotope(169.9347618,100,0.0304),new Isotope(170.9363258,101,0.1428),new Isotope(171.9363815,102,0.2183),new Isotope(172.9382108,103,0.1613),new Isotope(173.9388621,104,0.3183),new Isotope(175.9425717,106,0.1276)}),
            new Element(71,"Lu","Lutetium",new List<Isotope>{new Isotope(174.9407718,104,0.9741),new Isotope(175.9426863,105,0.0259)}),
            new Element(72,"Hf","Hafnium",new List<Isotope>{new Isotope(173.940046,102,0.0016),new Isotope(175.9414086,104,0.0526),new Isotope(176.9432207,105,0.1860),new Isotope(177.9436988,106,0.2728),new Isotope(178.9458161,107,0.1362),new Isotope(179.946550,108,0.3508)}),
            new Element(73,"Ta","Tantalum",new List<Isotope>{new Isotope(179.9474648,107,0.00012),new Isotope(180.9479958,108,0.99988)}),
            new Element(74,"W","Tungsten",new List<Isotope>{new Isotope(179.946704,106,0.0012),new Isotope(181.9482042,108,0.265),new Isotope(182.950223,109,0.1431),new Isotope(183.9509312,110,0.3064),new Isotope(185.9543641,112,0.2843)}),
            new Element(75,"Re","Rhenium",new List<Isotope>{new Isotope(184.952955,110,0.3740),new Isotope(186.9557531,112,0.6260)}),
            new Element(76,"Os","Osmium",new List<Isotope>{new Isotope(183.9524891,108,0.0002),new Isotope(185.9538382,110,0.0159),new Isotope(186.9557505,111,0.0196),new Isotope(187.9558382,112,0.1324),new Isotope(188.9581475,113,0.1615),new Isotope(189.958447,114,0.2626),new Isotope(191.9614807,116,0.4078)}),
            new Element(77,"Ir","Iridium",new List<Isotope>{new Isotope(190.960594,114,0.373),new Isotope(192.9629264,116,0.627)}),
            new Element(78,"Pt","Platinum",new List<Isotope>{new Isotope(189.959932,112,0.00014),new Isotope(191.961038,114,0.00782),new Isotope(193.9626803,116,0.32967),new Isotope(194.9647911,117,0.33832),new Isotope(195.9649515,118,0.25242),new Isotope(197.967893,120,0.07163)}),
            new Element(79,"Au","Gold",new List<Isotope>{new Isotope(196.9665687,118,1.0)}),
            new Element(80,"Hg","Mercury",new List<Isotope>{new Isotope(195.965833,116,0.0015),new Isotope(197.966769,118,0.0997),new Isotope(198.9682799,119,0.1687),new Isotope(199.968326,120,0.2310),new Isotope(200.9703023,121,0.1318),new Isotope(201.970643,122,0.2986),new Isotope(203.9734939,124,0.0687)}),
            new Element(81,"Tl","Thallium",new List<Isotope>{new Isotope(202.9723442,122,0.2952),new Isotope(204.9744275,124,0.7048)}),
            new Element(82,"Pb","Lead",new List<Isotope>{new Isotope(203.9730436,122,0.0140),new Isotope(205.9744653,124,0.2410),new Isotope(206.9758969,125,0.2210),new Isotope(207.9766521,126,0.5240)}),
            new Element(83,"Bi","Bismuth",new List<Isotope>{new Isotope(208.9803987,126,1.0)}),
            new Element(90,"Th","Thorium",new List<Isotope>{new Isotope(232.0380553,142,1.0)}),
            new Element(91,"Pa","Protactinium",new List<Isotope>{new Isotope(231.035884,140,1.0)}),
            new Element(92,"U","Uranium",new List<Isotope>{new Isotope(234.0409521,142, 0.000054),new Isotope(235.0439299,143, 0.007204),new Isotope(238.0507882,146, 0.992742)}),
        };
    }

    /// <summary>
    /// Does a linear scan of the table, so its cost grows with the number of entries. A
    /// one-argument call and GetElement(atomicNumber, null) both end up here.
    /// </summary>
    public IElement GetElement(int atomicNumber)
    {
        try{
            // First throws InvalidOperationException when nothing matches, for example for
            // atomicNumber 43, which the table skips.
            return _elements.First(a=> a.AtomicNumber == atomicNumber);
        }catch(Exception){
            // Any exception from the scan is replaced by UnknownElementException, so callers see a
            // single exception type; the message includes the requested number, as in "Unknown
            // Atomic Number: 43".
            throw new UnknownElementException("Unknown Atomic Number: "+atomicNumber);
        }
    }

    /// <summary>
    /// Matching uses string equality, which is case-sensitive and ordinal: "He" finds helium, while
    /// "he" or "HE" end in UnknownElementException.
    /// </summary>
    public IElement GetElement(string symbol)
    {
        try{
            // The == comparison does not throw when symbol is null. A miss still leaves First with
            // InvalidOperationException, which the catch below rethrows as UnknownElementException
            // with the symbol in its message.
            return _elements.First(a=> symbol == a.Symbol);
        }catch(Exception){
            throw new UnknownElementException("Unknown Symbol: "+symbol);
        }
    }

    /// <summary>
    /// Returns the whole table as IElement values, in ascending atomic-number order.
    /// </summary>
    public IEnumerable<IElement> GetElements()
    {
        // The filter runs lazily, each time the result is enumerated. CreateElementArray puts no
        // null into the array, so every element passes through.
        return _elements.Where(el=>el!=null);
    }

    /// <summary>
    /// With no fixed isotope number this behaves exactly like GetElement(int). With one, the
    /// element is resolved first, so an unknown atomic number raises UnknownElementException before
    /// any isotope search begins.
    /// </summary>
    public IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = null)
    {
        if(fixedIsotopeNumber.HasValue){
            return CreateFixedIsotopeElement(GetElement(atomicNumber), fixedIsotopeNumber.Value);
        }else{
            // This call binds to the one-parameter overload, not back to this method, because C#
            // prefers a candidate that needs no omitted optional arguments; that is why it does
            // not recurse.
            return GetElement(atomicNumber);
        }
    }

    /// <summary>
    /// Splits the same way as the atomic-number overload, but the key is symbol text given as a
    /// span of characters.
    /// </summary>
    public IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null)
    {
        if(fixedIsotopeNumber.HasValue){
            // The span is turned into a string because the symbol lookup takes a string. C# also
            // forbids capturing a ReadOnlySpan inside a lambda such as the one that lookup uses.
            return CreateFixedIsotopeElement(GetElement(new string(symbol)), fixedIsotopeNumber.Value);
        }else{
            // Binds to GetElement(string), because a string argument matches that parameter
            // exactly and the call omits no optional parameter.
            return GetElement(new string(symbol));
        }
    }

    /// <summary>
    /// Public and static, so any IElement, not only one from this provider, can be pinned to a
    /// single isotope. fixedIsotopeNumber is the mass number. Each call builds a new Element, and
    /// nothing is cached.
    /// </summary>
    public static IElement CreateFixedIsotopeElement(IElement element, int fixedIsotopeNumber){
        // Converts the mass number to a neutron count: for carbon with fixedIsotopeNumber 13, 13 −
        // 6 = 7, which selects the isotope at 13.0033548378. When no isotope matches, Single
        // throws InvalidOperationException rather than UnknownElementException. Carbon 14 gives 8,
        // which is not listed, so it fails this way. Single also throws when more than one isotope
        // matches.
        var initialIsotope = element.Isotopes.Single(x=>x.NeutronCount == (fixedIsotopeNumber - element.AtomicNumber));
        // Keeps the mass and neutron count of the matched isotope but sets the third value to 1.0,
        // since this isotope is now the element's only one.
        IIsotope isotope = new Isotope(initialIsotope.AtomicMass, initialIsotope.NeutronCount, 1.0);
        // The result keeps the atomic number but drops the element name. Its symbol is the mass
        // number placed before the original symbol, so carbon 13 becomes "13C". Passing that
        // symbol back to GetElement(string) fails with UnknownElementException, because the table
        // holds only "C".
        return new Element(element.AtomicNumber, 
            $"{fixedIsotopeNumber}{element.Symbol}",
            new ReadOnlyCollection<IIsotope>(new IIsotope[]{ isotope }));
    }
}
