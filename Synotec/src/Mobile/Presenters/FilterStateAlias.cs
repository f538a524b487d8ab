// One FilterState message for presenters and view models, so a publish reaches every subscriber.
global using FilterState = Synotec.Mobile.ViewModels.FilterState;
