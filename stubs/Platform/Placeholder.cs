// Stand-in placeholder: replaced by the platform stand-ins.
