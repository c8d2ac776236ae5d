namespace Singletons;

/// <summary>
/// Each holder is sealed and declares only static fields of its own type. Instances can come only
/// from the implicit parameterless constructor, which is internal in effect because the class is
/// internal.
/// </summary>
internal sealed class SingletonHolder001
{
	/// <summary>
	/// Plain static field, neither readonly nor volatile. It stays null until code elsewhere
	/// assigns it, and it can be reassigned at any time. Nothing here synchronizes access, so
	/// readers must allow for null and bring their own ordering when threads share it.
	/// </summary>
	internal static SingletonHolder001 Instance;
}
internal sealed class SingletonHolder002
{
	internal static SingletonHolder002 Instance;
}
internal sealed class SingletonHolder003
{
	/// <summary>
	/// The named slots are independent. Nothing ties First to Second: either can be null alone, and
	/// both can hold the same object.
	/// </summary>
	internal static SingletonHolder003 First;
	internal static SingletonHolder003 Second;
}
internal sealed class SingletonHolder004
{
	internal static SingletonHolder004 First;
	internal static SingletonHolder004 Second;
	internal static SingletonHolder004 Third;
}
internal sealed class SingletonHolder005
{
	internal static SingletonHolder005 Instance;
}
internal sealed class SingletonHolder006
{
	internal static SingletonHolder006 First;
	internal static SingletonHolder006 Second;
}
internal sealed class SingletonHolder007
{
	internal static SingletonHolder007 Instance;
}
internal sealed class SingletonHolder008
{
	internal static SingletonHolder008 Instance;
}
internal sealed class SingletonHolder009
{
	internal static SingletonHolder009 Instance;
}
internal sealed class SingletonHolder010
{
	internal static SingletonHolder010 First;
	internal static SingletonHolder010 Second;
}
internal sealed class SingletonHolder011
{
	internal static SingletonHolder011 Instance;
}
internal sealed class SingletonHolder012
{
	internal static SingletonHolder012 Instance;
}
internal sealed class SingletonHolder013
{
	internal static SingletonHolder013 Instance;
}
internal sealed class SingletonHolder014
{
	internal static SingletonHolder014 Instance;
}
internal sealed class SingletonHolder015
{
	internal static SingletonHolder015 Instance;
}
internal sealed class SingletonHolder016
{
	internal static SingletonHolder016 Instance;
}
internal sealed class SingletonHolder017
{
	internal static SingletonHolder017 Instance;
}
internal sealed class SingletonHolder018
{
	internal static SingletonHolder018 Instance;
}
internal sealed class SingletonHolder019
{
	internal static SingletonHolder019 Instance;
}
internal sealed class SingletonHolder020
{
	internal static SingletonHolder020 Instance;
}
internal sealed class SingletonHolder021
{
	internal static SingletonHolder021 Instance;
}
internal sealed class SingletonHolder022
{
	internal static SingletonHolder022 Instance;
}
internal sealed class SingletonHolder023
{
	internal static SingletonHolder023 Instance;
}
internal sealed class SingletonHolder024
{
	internal static SingletonHolder024 Instance;
}
internal sealed class SingletonHolder025
{
	internal static SingletonHolder025 Instance;
}
internal sealed class SingletonHolder026
{
	internal static SingletonHolder026 Instance;
}
internal sealed class SingletonHolder027
{
	internal static SingletonHolder027 Instance;
}
internal sealed class SingletonHolder028
{
	internal static SingletonHolder028 Instance;
}
internal sealed class SingletonHolder029
{
	internal static SingletonHolder029 Instance;
}
internal sealed class SingletonHolder030
{
	internal static SingletonHolder030 Instance;
}
internal sealed class SingletonHolder031
{
	internal static SingletonHolder031 Instance;
}
internal sealed class SingletonHolder032
{
	internal static SingletonHolder032 Instance;
}
internal sealed class SingletonHolder033
{
	internal static SingletonHolder033 Instance;
}
internal sealed class SingletonHolder034
{
	internal static SingletonHolder034 Instance;
}
internal sealed class SingletonHolder035
{
	internal static SingletonHolder035 Instance;
}
internal sealed class SingletonHolder036
{
	internal static SingletonHolder036 First;
	internal static SingletonHolder036 Second;
}
internal sealed class SingletonHolder037
{
	internal static SingletonHolder037 Instance;
}
internal sealed class SingletonHolder038
{
	internal static SingletonHolder038 Instance;
}
internal sealed class SingletonHolder039
{
	internal static SingletonHolder039 Instance;
}
internal sealed class SingletonHolder040
{
	internal static SingletonHolder040 Instance;
}
internal sealed class SingletonHolder041
{
	internal static SingletonHolder041 Instance;
}
internal sealed class SingletonHolder042
{
	internal static SingletonHolder042 Instance;
}
internal sealed class SingletonHolder043
{
	internal static SingletonHolder043 Instance;
}
internal sealed class SingletonHolder044
{
	internal static SingletonHolder044 Instance;
}
internal sealed class SingletonHolder045
{
	internal static SingletonHolder045 Instance;
}
internal sealed class SingletonHolder046
{
	internal static SingletonHolder046 Instance;
}
internal sealed class SingletonHolder047
{
	internal static SingletonHolder047 Instance;
}
internal sealed class SingletonHolder048
{
	internal static SingletonHolder048 Instance;
}
internal sealed class SingletonHolder049
{
	internal static SingletonHolder049 Instance;
}
internal sealed class SingletonHolder050
{
	/// <summary>
	/// Four slots, the most of any holder here. They follow the same rule as the two- and
	/// three-slot holders: each starts null and is assigned separately.
	/// </summary>
	internal static SingletonHolder050 First;
	internal static SingletonHolder050 Second;
	internal static SingletonHolder050 Third;
	internal static SingletonHolder050 Fourth;
}
internal sealed class SingletonHolder051
{
	internal static SingletonHolder051 Instance;
}
internal sealed class SingletonHolder052
{
	internal static SingletonHolder052 Instance;
}
internal sealed class SingletonHolder053
{
	internal static SingletonHolder053 Instance;
}
internal sealed class SingletonHolder054
{
	internal static SingletonHolder054 First;
	internal static SingletonHolder054 Second;
}
internal sealed class SingletonHolder055
{
	internal static SingletonHolder055 Instance;
}
internal sealed class SingletonHolder056
{
	internal static SingletonHolder056 Instance;
}
internal sealed class SingletonHolder057
{
	internal static SingletonHolder057 Instance;
}
internal sealed class SingletonHolder058
{
	internal static SingletonHolder058 Instance;
}
internal sealed class SingletonHolder059
{
	/// <summary>
	/// Declaration order carries no meaning here. No field has an initializer, so all start null
	/// whatever their order.
	/// </summary>
	internal static SingletonHolder059 Third;
	internal static SingletonHolder059 First;
	internal static SingletonHolder059 Fourth;
	internal static SingletonHolder059 Second;
}
internal sealed class SingletonHolder060
{
	internal static SingletonHolder060 Instance;
}
internal sealed class SingletonHolder061
{
	internal static SingletonHolder061 Instance;
}
internal sealed class SingletonHolder062
{
	internal static SingletonHolder062 Instance;
}
internal sealed class SingletonHolder063
{
	internal static SingletonHolder063 Instance;
}
internal sealed class SingletonHolder064
{
	internal static SingletonHolder064 Instance;
}
internal sealed class SingletonHolder065
{
	internal static SingletonHolder065 Instance;
}
internal sealed class SingletonHolder066
{
	internal static SingletonHolder066 Instance;
}
internal sealed class SingletonHolder067
{
	internal static SingletonHolder067 First;
	internal static SingletonHolder067 Second;
}
internal sealed class SingletonHolder068
{
	internal static SingletonHolder068 Instance;
}
internal sealed class SingletonHolder069
{
	internal static SingletonHolder069 Instance;
}
internal sealed class SingletonHolder070
{
	internal static SingletonHolder070 Instance;
}
internal sealed class SingletonHolder071
{
	internal static SingletonHolder071 Instance;
}
internal sealed class SingletonHolder072
{
	internal static SingletonHolder072 Instance;
}
internal sealed class SingletonHolder073
{
	internal static SingletonHolder073 Instance;
}
internal sealed class SingletonHolder074
{
	internal static SingletonHolder074 Instance;
}
internal sealed class SingletonHolder075
{
	internal static SingletonHolder075 Instance;
}
internal sealed class SingletonHolder076
{
	internal static SingletonHolder076 Instance;
}
internal sealed class SingletonHolder077
{
	internal static SingletonHolder077 Instance;
}
internal sealed class SingletonHolder078
{
	internal static SingletonHolder078 Instance;
}
internal sealed class SingletonHolder079
{
	internal static SingletonHolder079 Instance;
}
internal sealed class SingletonHolder080
{
	internal static SingletonHolder080 Instance;
}
internal sealed class SingletonHolder081
{
	internal static SingletonHolder081 Instance;
}
internal sealed class SingletonHolder082
{
	internal static SingletonHolder082 Instance;
}
internal sealed class SingletonHolder083
{
	internal static SingletonHolder083 Instance;
}
internal sealed class SingletonHolder084
{
	internal static SingletonHolder084 Instance;
}
internal sealed class SingletonHolder085
{
	internal static SingletonHolder085 Instance;
}
internal sealed class SingletonHolder086
{
	internal static SingletonHolder086 Instance;
}
internal sealed class SingletonHolder087
{
	internal static SingletonHolder087 Instance;
}
internal sealed class SingletonHolder088
{
	internal static SingletonHolder088 Instance;
}
internal sealed class SingletonHolder089
{
	internal static SingletonHolder089 Instance;
}
internal sealed class SingletonHolder090
{
	internal static SingletonHolder090 First;
	internal static SingletonHolder090 Second;
}
internal sealed class SingletonHolder091
{
	internal static SingletonHolder091 Instance;
}
internal sealed class SingletonHolder092
{
	internal static SingletonHolder092 First;
	internal static SingletonHolder092 Second;
	internal static SingletonHolder092 Third;
}
internal sealed class SingletonHolder093
{
	internal static SingletonHolder093 Instance;
}
internal sealed class SingletonHolder094
{
	internal static SingletonHolder094 Instance;
}
internal sealed class SingletonHolder095
{
	internal static SingletonHolder095 Instance;
}
internal sealed class SingletonHolder096
{
	internal static SingletonHolder096 Instance;
}
internal sealed class SingletonHolder097
{
	internal static SingletonHolder097 Instance;
}
internal sealed class SingletonHolder098
{
	internal static SingletonHolder098 Instance;
}
internal sealed class SingletonHolder099
{
	internal static SingletonHolder099 First;
	internal static SingletonHolder099 Second;
}
internal sealed class SingletonHolder100
{
	internal static SingletonHolder100 Instance;
}
internal sealed class SingletonHolder101
{
	internal static SingletonHolder101 Instance;
}
internal sealed class SingletonHolder102
{
	internal static SingletonHolder102 Instance;
}
internal sealed class SingletonHolder103
{
	internal static SingletonHolder103 First;
	internal static SingletonHolder103 Second;
}
internal sealed class SingletonHolder104
{
	/// <summary>
	/// Same as the other out-of-order holders: without initializers, Second before First changes
	/// nothing.
	/// </summary>
	internal static SingletonHolder104 Second;
	internal static SingletonHolder104 First;
}
internal sealed class SingletonHolder105
{
	internal static SingletonHolder105 Instance;
}
internal sealed class SingletonHolder106
{
	internal static SingletonHolder106 Instance;
}
internal sealed class SingletonHolder107
{
	internal static SingletonHolder107 Instance;
}
internal sealed class SingletonHolder108
{
	internal static SingletonHolder108 Instance;
}
internal sealed class SingletonHolder109
{
	/// <summary>
	/// Fields listed out of name order start null together, so reordering them has no effect.
	/// </summary>
	internal static SingletonHolder109 Fourth;
	internal static SingletonHolder109 First;
	internal static SingletonHolder109 Second;
	internal static SingletonHolder109 Third;
}
internal sealed class SingletonHolder110
{
	internal static SingletonHolder110 Instance;
}
internal sealed class SingletonHolder111
{
	internal static SingletonHolder111 Instance;
}
internal sealed class SingletonHolder112
{
	internal static SingletonHolder112 Instance;
}
internal sealed class SingletonHolder113
{
	internal static SingletonHolder113 Instance;
}
internal sealed class SingletonHolder114
{
	internal static SingletonHolder114 Instance;
}
internal sealed class SingletonHolder115
{
	internal static SingletonHolder115 Instance;
}
internal sealed class SingletonHolder116
{
	internal static SingletonHolder116 Instance;
}
internal sealed class SingletonHolder117
{
	internal static SingletonHolder117 Instance;
}
internal sealed class SingletonHolder118
{
	internal static SingletonHolder118 First;
	internal static SingletonHolder118 Second;
	internal static SingletonHolder118 Third;
}
internal sealed class SingletonHolder119
{
	internal static SingletonHolder119 Instance;
}
internal sealed class SingletonHolder120
{
	internal static SingletonHolder120 Instance;
}
internal sealed class SingletonHolder121
{
	internal static SingletonHolder121 Instance;
}
internal sealed class SingletonHolder122
{
	internal static SingletonHolder122 Instance;
}
internal sealed class SingletonHolder123
{
	internal static SingletonHolder123 Instance;
}
internal sealed class SingletonHolder124
{
	internal static SingletonHolder124 Instance;
}
internal sealed class SingletonHolder125
{
	internal static SingletonHolder125 Instance;
}
internal sealed class SingletonHolder126
{
	internal static SingletonHolder126 Instance;
}
