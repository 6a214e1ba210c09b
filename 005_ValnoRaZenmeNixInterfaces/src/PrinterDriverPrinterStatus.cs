namespace ValnoRa.DiLand.Interfaces
{ 
}
