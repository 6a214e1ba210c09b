namespace ValnoRa.ZenmeNix.Interfaces
{ 
}
