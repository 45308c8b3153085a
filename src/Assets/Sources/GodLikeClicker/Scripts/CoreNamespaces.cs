// Namespaces that the core's scripts import with using lines only (none of their types is called).
// IFacebook is the maker's Facebook namespace (GetRanking, RankingUser); its code is not among the scripts.
namespace IFacebook { }
